/*
 * Request contract that names one revision of an asset by pairing its Guid with an integer
 * revision number.
 */
using System;
using System.Xml.Serialization;
using System.Net.Security;
using System.ComponentModel;
using System.Windows.Forms;

namespace Eltador.AssetInternal.V1.Requests
{
	[LicenseProvider(typeof(LicenseSource.Provider))]
	public class AssetCentralIdentifier
	{
		public Guid AssetId { get; set; }

		public int Revision { get; set; }

		/// <summary>
		/// LicenseManager.Validate throws when no license is granted, so the first use of this type
		/// then fails with a TypeInitializationException.
		/// </summary>
		static AssetCentralIdentifier() => LicenseManager.Validate(typeof(AssetCentralIdentifier));
	}
}
