/*
 * Request body carrying only a new owner string for an asset; it is checked for a license like the
 * other contracts.
 */
using System.Xml.Serialization;
using System.Net.Security;
using System.ComponentModel;
using System.Windows.Forms;

namespace Eltador.AssetInternal.V1.Requests
{
	[LicenseProvider(typeof(LicenseSource.Provider))]
	public class AssetChangeRequest
	{
		public string Owner { get; set; }

		/// <summary>
		/// The static constructor runs once, before any instance is created, so an unlicensed
		/// caller cannot construct this request.
		/// </summary>
		static AssetChangeRequest() => LicenseManager.Validate(typeof(AssetChangeRequest));
	}
}
