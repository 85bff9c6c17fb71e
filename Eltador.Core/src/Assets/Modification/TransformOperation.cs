using System.Diagnostics.CodeAnalysis;

using Eltador.WorldExport;

using GlmSharp;

namespace Eltador.Assets.Modification;

#if GLM_DOUBLE
[SuppressMessage("Style", "IDE0055:Fix formatting",
                       Justification = "GlmSharp.dmat4 interferes with formatting.")]
#endif
public record TransformOperation : IEntityPathOperation
{
    public EntityPath EntityPath { get; init; }

    public dmat4 Transformation { get; init; }

    public string ParametricOptionsData { get; init; }
}
