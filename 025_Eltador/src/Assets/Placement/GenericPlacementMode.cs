using Eltador.Assets.Modification;
using Eltador.Cad.Base;
using Eltador.RendererApi;
using Eltador.RendererAssetLibrary;
using Eltador.WorldExport;
using GlmSharp;
using Mat4d = Eltador.Cad.Base.Mat4d;


namespace Eltador.Assets.Placement
{
	/// <summary>
	/// With no AssetPlacementTypeAttribute, PlacementName is null and placements are tracked as
	/// "Generic".
	/// </summary>
	public class GenericPlacementMode : AssetPlacementMode
	{
	}
}
