/*
 * Placement mode with no behaviour of its own; lacking a placement-type attribute, its
 * PlacementName is null.
 */
using Eltador.Assets.Modification;
using Eltador.RendererApi;
using Eltador.RendererAssetLibrary;
using Eltador.WorldExport;
using GlmSharp;
using Mat4d = GlmSharp.dmat4;


namespace Eltador.Assets.Placement
{
	public class GenericPlacementMode : AssetPlacementMode
	{
	}
}
