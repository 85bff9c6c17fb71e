using Eltador.Cad.ExportedWorld;

namespace Eltador.Sketchup.Plugin.Export
{
	/// <summary>
	/// The special export id of the one container under the root that holds all Skatter copies; beside
	/// the other special ids of <see cref="ExportId"/>, which has none for it.
	/// </summary>
	public static class SkatterExportIds
	{
		extension(ExportId)
		{
			/// <summary>
			/// Special ids wrap plain strings, so every container built from this one is equal to it.
			/// </summary>
			public static ExportId SpecialSkatterContainer => new ExportId("SkatterContainer");
		}
	}
}
