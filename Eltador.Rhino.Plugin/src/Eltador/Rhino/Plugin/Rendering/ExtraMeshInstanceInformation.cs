/*
 * Carries optional front and back material ids for a mesh instance; TryParseMeshInstance uses each
 * one only when it is not ExportId.Empty.
 */
using Eltador.Cad.ExportedWorld;

namespace Eltador.Rhino.Plugin.Rendering;

public record ExtraMeshInstanceInformation
{
    public ExportId FrontMaterialId { get; set; }
    public ExportId BackMaterialId { get; set; }

    public static ExtraMeshInstanceInformation CreateExtraInformation(ExportId frontMaterial, ExportId backMaterial)
    {
        return new ExtraMeshInstanceInformation
        {
            FrontMaterialId = frontMaterial,
            BackMaterialId = backMaterial,
        };
    }
}
