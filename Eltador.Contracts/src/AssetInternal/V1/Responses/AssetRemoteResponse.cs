/*
 * Response for a remote asset that combines the AssetRemoteIdentifier fields with a working title
 * and a URI string from which the file can be fetched.
 */
using System;
using System.Xml.Serialization;
using System.Net.Security;
using System.ComponentModel;
using System.Windows.Forms;

namespace Eltador.AssetInternal.V1.Responses
{
	[LicenseProvider(typeof(LicenseSource.Provider))]
	public class AssetRemoteResponse
	{
		public Guid AssetId { get; set; }

		public string ReleaseLabel { get; set; }

		public string WorkingTitle { get; set; }

		/// <summary>
		/// Held as a plain string, so it is not checked as a valid URI.
		/// </summary>
		public string FileGetUri { get; set; }


		static AssetRemoteResponse() => LicenseManager.Validate(typeof(AssetRemoteResponse));
	}
}
