using Autodesk.Revit.DB;
using Eltador.Cad.Documents;

namespace Eltador.Revit.Plugin.MaterialEditor
{
	/// <summary>
	/// Provides method for creating RevitMaterial object, by using read
	/// material and document.
	/// </summary>
	public interface IRevitMaterialFactory
	{
		/// <summary>
		/// Creates RevitMaterial object, by combining read material,
		/// document and reference to Revit material.
		/// </summary>
		/// <param name="material">Material read in document, using material reader.</param>
		/// <param name="document">Document.</param>
		/// <returns>RevitMaterial object.</returns>
		RevitMaterial CreateMaterial(Material material, ICadDocument document);
	}
}
