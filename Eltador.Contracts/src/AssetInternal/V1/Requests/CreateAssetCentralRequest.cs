/*
 * Request to create a central asset, holding an import flag, an optional-looking remote identifier
 * and a working title.
 */
using System.Xml.Serialization;
using System.Net.Security;
using System.ComponentModel;
using System.Windows.Forms;

namespace Eltador.AssetInternal.V1.Requests
{
	[LicenseProvider(typeof(LicenseSource.Provider))]
	public class CreateAssetCentralRequest
	{
		/// <summary>
		/// The class enforces no link between this flag and AssetRemoteIdentifier, so callers must
		/// decide which fields they fill in.
		/// </summary>
		public bool ImportFromRemote { get; set; }

		public AssetRemoteIdentifier AssetRemoteIdentifier { get; set; }

		public string WorkingTitle { get; set; }

		static CreateAssetCentralRequest() => LicenseManager.Validate(typeof(CreateAssetCentralRequest));
	}
}
