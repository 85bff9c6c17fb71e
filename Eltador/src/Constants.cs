/*
 * Holds fixed naming strings for each supported host CAD: the brand name, the log directory and
 * file prefix, the boot error log suffix and the diagnostics report prefix. Each host has one
 * read-only CadConstants instance that is created when the class is initialised.
 */
namespace Eltador;

public static class Constants
{
    public static readonly CadConstants Archicad = new CadConstants(
        BrandName: "Archicad",
        LogsDirectoryNameAndFilePrefix: "EltadorArchicadPlugin",
        BootErrorLogSuffix: "Archicad",
        DiagnosticsReportPrefix: "Archicad"
    );

    public static readonly CadConstants Revit = new CadConstants(
        BrandName: "Revit",
        LogsDirectoryNameAndFilePrefix: "EltadorRevitPlugin",
        BootErrorLogSuffix: "Revit",
        DiagnosticsReportPrefix: "Revit"
    );

    /// <summary>
    /// The diagnostics prefix here differs from the brand name, so neither value can be derived
    /// from the other.
    /// </summary>
    public static readonly CadConstants Rhino = new CadConstants(
        BrandName: "Rhino",
        LogsDirectoryNameAndFilePrefix: "EltadorRhinoPlugin",
        BootErrorLogSuffix: "Rhino",
        DiagnosticsReportPrefix: "Rhinoceros"
    );

    /// <summary>
    /// The brand name is written "SketchUp", but the log prefix uses "Sketchup".
    /// </summary>
    public static readonly CadConstants Sketchup = new CadConstants(
        BrandName: "SketchUp",
        LogsDirectoryNameAndFilePrefix: "EltadorSketchupPlugin",
        BootErrorLogSuffix: "SketchUp",
        DiagnosticsReportPrefix: "SketchUp"
    );

    public static readonly CadConstants Sollavex = new CadConstants(
        BrandName: "Sollavex",
        LogsDirectoryNameAndFilePrefix: "EltadorSollavexPlugin",
        BootErrorLogSuffix: "Sollavex",
        DiagnosticsReportPrefix: "Sollavex"
    );

    /// <summary>
    /// Because this is a positional record, instances compare by value, and the named arguments
    /// above bind to these parameters.
    /// </summary>
    public record CadConstants(
        string BrandName,
        string LogsDirectoryNameAndFilePrefix,
        string BootErrorLogSuffix,
        string DiagnosticsReportPrefix);
}
