/*
 * Response describing a central asset by its Guid, working title and owner, the same fields the
 * create and change requests set.
 */
using System;
using System.Xml.Serialization;
using System.Net.Security;
using System.ComponentModel;
using System.Windows.Forms;

namespace Eltador.AssetInternal.V1.Responses
{
	[LicenseProvider(typeof(LicenseSource.Provider))]
	public class AssetCentralResponse
	{
		public Guid AssetId { get; set; }

		public string WorkingTitle { get; set; }

		public string Owner { get; set; }

		/// <summary>
		/// If validation throws, this type stays unusable for the rest of the process.
		/// </summary>
		static AssetCentralResponse() => LicenseManager.Validate(typeof(AssetCentralResponse));
	}
}
