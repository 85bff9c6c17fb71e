/*
 * A three-valued decision: stop at -1, continue at 0, skip at 1.
 */
namespace Eltador.Archicad.ArchicadApi;

public enum ExportAction
{
    Cancel = -1,
    ContinueExport = 0,
    Skip = 1,
    /// <summary>
    /// These three names are aliases with the same values as the three above, so either spelling
    /// compares equal.
    /// </summary>
    StopParsing = Cancel,
    ExportThisElement = ContinueExport,
    SkipThisElement = Skip,
}
