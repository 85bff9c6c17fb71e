/*
 * Response to adding a revision: the revision number that was assigned and a URL string for
 * uploading its content.
 */
using System.Xml.Serialization;
using System.Net.Security;
using System.ComponentModel;
using System.Windows.Forms;

namespace Eltador.AssetInternal.V1.Responses
{
	[LicenseProvider(typeof(LicenseSource.Provider))]
	public class AddAssetCentralRevisionResponse
	{
		/// <summary>
		/// This number is the same kind of value that AssetCentralIdentifier.Revision carries when
		/// a request later names this revision.
		/// </summary>
		public int Revision { get; set; }

		public string PresignedUploadUrl { get; set; }

		static AddAssetCentralRevisionResponse() => LicenseManager.Validate(typeof(AddAssetCentralRevisionResponse));
	}
}
