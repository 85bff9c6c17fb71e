using Eltador.Cad.Materials;

namespace Eltador.Revit.Plugin.Export
{
	/// <summary>
	/// Provides method to find and combine properties from native Revit materials
	/// with properties from Eltador materials.
	/// </summary>
	public interface IMaterialCombiner
	{
		/// <summary>
		/// Injects common properties of Revit materials with missing properties in
		/// Eltador materials.
		/// </summary>
		/// <param name="eltadorMaterial">Eltador material, which needs properties to be populated</param>
		/// <param name="revitMaterial">Revit material, which should be stripped of common properties</param>
		void CombineMaterials(ref Material eltadorMaterial, Material revitMaterial);
	}
}
