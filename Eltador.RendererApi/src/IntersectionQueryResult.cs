using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Eltador.RendererApi
{
    public class IntersectionQueryResult
    {
        /// <summary>
        /// The result of the intersection query.
        /// </summary>
        public EltadorResult Result { get; }
        
        /// <summary>
        /// List of intersecting model instance IDs.
        /// </summary>
        public IReadOnlyCollection<ModelEntityId> IntersectingModelInstanceIds { get; }

        /// <summary>
        /// List of intersecting placeholder instance IDs.
        /// </summary>
        public IReadOnlyCollection<ModelEntityId> IntersectingPlaceholderInstanceIds { get; }
        
        /// <summary>
        /// The arrays are stored as given without copying, so changing them later changes this
        /// result.
        /// </summary>
        public IntersectionQueryResult(EltadorResult result, ModelEntityId[] intersectingModelInstanceIds, ModelEntityId[] intersectingPlaceholderInstanceIds)
        {
            Result = result;
            IntersectingModelInstanceIds = intersectingModelInstanceIds;
            IntersectingPlaceholderInstanceIds = intersectingPlaceholderInstanceIds;
        }

        /// <summary>
        /// Failure results get empty collections instead of null, so callers can enumerate them
        /// without checks.
        /// </summary>
        public IntersectionQueryResult(EltadorResult result)
            : this(result, new ModelEntityId[0], new ModelEntityId[0])
        {
        }
    }
}
