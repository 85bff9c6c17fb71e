/*
 * Supplies user identifiers: a license id only for full or promotional licenses, and user and
 * machine names joined with different separators for two web features.
 */
using System;
using Eltador.License;

namespace Eltador;

public class UserDataProvider : IUserDataProvider
{
	private readonly IEltadorLicense _license;

	public virtual string CustomerId
	{
		get
		{
			// Any other license kind yields an empty customer id rather than the selected
			// license's id.
			if (!_license.IsFull() && !_license.IsPromo())
			{
				return string.Empty;
			}
			return _license.SelectedLicense.LicenseId;
		}
	}

	public string UserIdForPanorama => Environment.UserName + "//" + Environment.MachineName;

	public string UserIdForWebExport => Environment.UserName + "@" + Environment.MachineName;

	public UserDataProvider(IEltadorLicense license)
	{
		_license = license;
	}
}
