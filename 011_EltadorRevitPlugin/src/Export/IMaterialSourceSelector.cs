using Autodesk.Revit.DB;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Revit.Plugin.Export
{
	/// <summary>
	/// Provides method to choose the final material for an element, which could be
	/// either Revit's own material or an Eltador material set in parameters.
	/// </summary>
	public interface IMaterialSourceSelector
	{
		/// <summary>
		/// Reads and decides which properties should be used to create
		/// material in EWT for given element.
		/// </summary>
		/// <param name="material">Reference to the Revit material</param>
		/// <param name="node">Revit element's material node</param>
		/// <returns>Prepared WorldGraphMaterial for use in EWT</returns>
		WorldGraphMaterial GetMaterialForWorld(Material material, MaterialNode node = null);

		/// <summary>
		/// Decides which properties (Eltador or native Revit) should be used for
		/// an element from a link.
		/// </summary>
		/// <param name="material">Reference to the Revit material</param>
		/// <param name="appearance">Eltador material, which defines link element's appearance</param>
		/// <returns>Prepared WorldGraphMaterial for use in EWT</returns>
		WorldGraphMaterial GetMaterialForWorld(Material material, Cad.Materials.Material appearance);

		/// <summary>
		/// Reads and decides which properties should be used to create
		/// material in the material editor, for given element.
		/// </summary>
		/// <param name="material">Reference to the Revit material</param>
		/// <returns>Prepared Material for use in Material Editor</returns>
		Cad.Materials.Material GetMaterialForEditor(Material material);
	}
}
