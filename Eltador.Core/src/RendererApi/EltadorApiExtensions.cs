/*
 * Extension helpers on the renderer interaction API. They apply or clear a visual effect across a
 * mix of scene entities, and they convert between 4x4 matrices and the flat float arrays in
 * PlaceholderTransformation. Every set and remove helper routes through SetVisualEffects, where a
 * null effect means clear only. SetVisualEffects groups entities by type and sends geometry and
 * placeholders to their own API calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Renderer;
using GlmSharp;

namespace Eltador.RendererApi
{
    public static class EltadorApiExtensions
    {
        public static EltadorResult SetVisualEffect(this IEltadorInteractionApi interactionApi, RendererInstanceId entity, IVisualEffect highlight)
        {
            return SetVisualEffects(interactionApi, new[] {entity}, highlight);
        }

        /// <summary>
        /// For each type group, existing highlights are removed first and the new effect is set
        /// afterward if it is non-null, so effects replace each other rather than stack. The first
        /// non-SUCCESS result is kept, but later calls still run. Example: remove returns failure X
        /// and set returns SUCCESS, so X is returned. An empty input returns SUCCESS. Any other
        /// entity type throws NotImplementedException, possibly after earlier groups were already
        /// changed.
        /// </summary>
        public static EltadorResult SetVisualEffects(this IEltadorInteractionApi interactionApi, IEnumerable<RendererInstanceId> entities, IVisualEffect highlight)
        {
            var result = EltadorResult.SUCCESS;

            var grouping = entities.GroupBy(e => e.Type);
            foreach (var group in grouping)
            {
                // The type is dropped here because the group key already fixes it.
                var ids = group.Select(e => new ModelEntityId(e.ModelId, e.InstanceId)).ToArray();

                switch (group.Key)
                {
                    case SceneEntityType.GEOMETRY:
                        CombineResult(interactionApi.RemoveModelHighlights(ids, out _));
                        if (highlight != null)
                        {
                            CombineResult(interactionApi.SetModelHighlights(ids, highlight, out _));
                        }
                        break;
                    case SceneEntityType.PLACEHOLDER:
                        CombineResult(interactionApi.RemovePlaceholderHighlights(ids, out _));
                        if (highlight != null)
                        {
                            CombineResult(interactionApi.SetPlaceholderHighlights(ids, highlight, out _));
                        }
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }

            // Records only the first failure; once result is not SUCCESS, later results are
            // ignored.
            void CombineResult(EltadorResult newResult)
            {
                if (result != EltadorResult.SUCCESS)
                {
                    return;
                }

                result = newResult;
            }

            return result;
        }

        public static EltadorResult RemoveVisualEffect(this IEltadorInteractionApi interactionApi, RendererInstanceId entity)
        {
            return SetVisualEffects(interactionApi, new[] {entity}, null);
        }

        public static EltadorResult RemoveVisualEffects(this IEltadorInteractionApi interactionApi, IEnumerable<RendererInstanceId> entites)
        {
            return SetVisualEffects(interactionApi, entites, null);
        }

        /// <summary>
        /// RotationScale is read as three 3-float vectors starting at offsets 0, 3 and 6, and
        /// Translation becomes the fourth column. This needs at least nine and three floats, which
        /// are widened to double.
        /// </summary>
        public static dmat4 ToMatrix(this PlaceholderTransformation placeholderTransformation)
        {
            return new dmat4((dvec3)new vec3(placeholderTransformation.RotationScale),
                             (dvec3)new vec3(placeholderTransformation.RotationScale, 3),
                             (dvec3)new vec3(placeholderTransformation.RotationScale, 6),
                             (dvec3)new vec3(placeholderTransformation.Translation));
        }

        /// <summary>
        /// The upper-left 3x3 becomes RotationScale, and the xyz of Column3 becomes Translation.
        /// Narrowing from double to float loses precision.
        /// </summary>
        public static PlaceholderTransformation ToPlaceholderTransformation(this dmat4 transformation)
        {
            var rotationScale = new dmat3(transformation);
            var translation = new dvec3(transformation.Column3);

            var placeholderTransformation = new PlaceholderTransformation
            {
                RotationScale = rotationScale.Select(d => (float)d).ToArray(),
                Translation = translation.Select(d => (float)d).ToArray()
            };
            return placeholderTransformation;
        }

        /// <summary>
        /// Same split as the double overload, but the values are already float, so nothing is
        /// narrowed.
        /// </summary>
        public static PlaceholderTransformation ToPlaceholderTransformation(this mat4 transformation)
        {
            var rotationScale = new mat3(transformation);
            var translation = new vec3(transformation.Column3);

            var placeholderTransformation = new PlaceholderTransformation
            {
                RotationScale = rotationScale.ToArray(),
                Translation = translation.ToArray(),
            };
            return placeholderTransformation;
        }
    }
}
