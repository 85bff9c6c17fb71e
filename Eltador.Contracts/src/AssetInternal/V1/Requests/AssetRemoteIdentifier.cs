/*
 * Identifies an asset held remotely by its Guid plus a release label string, where
 * AssetCentralIdentifier uses a numeric revision instead.
 */
using System;
using System.Xml.Serialization;
using System.Net.Security;
using System.ComponentModel;
using System.Windows.Forms;

namespace Eltador.AssetInternal.V1.Requests
{
	[LicenseProvider(typeof(LicenseSource.Provider))]
	public class AssetRemoteIdentifier
	{
		public Guid AssetId { get; set; }

		public string ReleaseLabel { get; set; }

		/// <summary>
		/// The license check runs once per application domain, on first use of the type.
		/// </summary>
		static AssetRemoteIdentifier() => LicenseManager.Validate(typeof(AssetRemoteIdentifier));
	}
}
