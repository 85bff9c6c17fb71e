/*
 * Response for one stored revision of an asset, giving the revision number, its author, its
 * creation date and a URI string for fetching the file.
 */
using System;
using System.Xml.Serialization;
using System.Net.Security;
using System.ComponentModel;
using System.Windows.Forms;

namespace Eltador.AssetInternal.V1.Responses
{
	[LicenseProvider(typeof(LicenseSource.Provider))]
	public class RevisionResponse
	{
		public Guid AssetId { get; set; }

		/// <summary>
		/// Together with AssetId, this value matches the pair that AssetCentralIdentifier sends.
		/// </summary>
		public int Revision { get; set; }

		public string Author { get; set; }

		public DateTime CreationDate { get; set; }
		
		public string FileGetUri { get; set; }

		static RevisionResponse() => LicenseManager.Validate(typeof(RevisionResponse));
	}
}
