using Eltador.Cad.Materials;
using Eltador.Materials;
using GlmSharp;

namespace Eltador.WorldTransfer;

public partial class EltadorView
{
	/// <summary>
	/// The diffuse colour the renderer gets for a material, e.g. to tint a light placed on it.
	/// </summary>
	private dvec3 GetDiffuseColor(Material material)
	{
		return _cadMaterialConverter.Convert(material).Material.GetDiffuseColor();
	}
}
