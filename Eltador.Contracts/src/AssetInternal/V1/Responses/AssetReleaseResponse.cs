/*
 * Response describing one release of an asset: its label, its release date and its author.
 */
using System;
using System.Xml.Serialization;
using System.Net.Security;
using System.ComponentModel;
using System.Windows.Forms;

namespace Eltador.AssetInternal.V1.Responses
{
	[LicenseProvider(typeof(LicenseSource.Provider))]
	public class AssetReleaseResponse
	{
		public string ReleaseLabel { get; set; }

		/// <summary>
		/// DateTime carries no time zone here beyond its Kind, so producers and consumers must
		/// agree on local or UTC.
		/// </summary>
		public DateTime ReleaseDate { get; set; }

		public string Author { get; set; }

		static AssetReleaseResponse() => LicenseManager.Validate(typeof(AssetReleaseResponse));
	}
}
