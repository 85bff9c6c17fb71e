/*
 * Holds one constant string used as the name of a temporary batch-rendering page.
 */
namespace Eltador.Sketchup.Plugin.SceneManagement;

public static class SketchupBatchRenderer
{
    public const string TemporaryPageName = "__Eltador_BatchRendering_Page";
}
