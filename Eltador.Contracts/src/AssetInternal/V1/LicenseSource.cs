using System;
using System.ComponentModel;

namespace Eltador.AssetInternal.V1
{
	/// <summary>
	/// Licence source named by the asset-internal contracts' LicenseProvider attributes. No licence
	/// for them ships with this build, so Provider grants none and LicenseManager.Validate refuses
	/// each of those types.
	/// </summary>
	public static class LicenseSource
	{
		public class Provider : LicenseProvider
		{
			public override System.ComponentModel.License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) => null;
		}
	}
}
