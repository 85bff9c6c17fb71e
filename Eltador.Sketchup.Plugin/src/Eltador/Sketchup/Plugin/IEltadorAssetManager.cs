/*
 * Contract for looking up or creating the SketchUp component definition of a placeable asset in a
 * model, and for deriving a transformation from a base one.
 */
using Eltador.Cad.Assets;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.Plugin
{
	public interface IEltadorAssetManager
	{
		bool TryGetAssetComponentDefinition(IModel model, PlaceableAsset asset,
			out IComponentDefinition componentDefinition);

		IComponentDefinition CreateAssetComponentDefinition(IModel model, PlaceableAsset asset);

		dmat4 GetTransformation(dmat4 baseTransformation);
	}
}
