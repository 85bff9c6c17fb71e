/*
 * Selects scene instances from asset objects and maps double-precision matrices and
 * single-precision point arrays.
 */
using GlmSharp;
using System.Collections.Generic;

namespace MaterialConversion {
    public interface IGeometryTransformer {
        IEnumerable<SceneInstance> FilterItems(IReadOnlyCollection<AssetObject> items);
        dmat4 TransformMatrix(dmat4 matrix);
        vec3[] TransformPoints(vec3[] points);
    }
}
