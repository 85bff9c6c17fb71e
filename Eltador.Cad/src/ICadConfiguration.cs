namespace Eltador.Cad;

/// <summary>
/// Fixed capabilities of the CAD host; the values do not change while the CAD runs.
/// </summary>
public interface ICadConfiguration
{
    /// <summary>
    /// Gets a value for whether the CAD supports RPC content.
    /// </summary>
    bool HasRpcSupport { get; }

    /// <summary>
    /// Gets a value for whether the CAD provides BIM elements.
    /// </summary>
    bool IsBimSupported { get; }

    /// <summary>
    /// Gets the name the CAD uses for its views, for display.
    /// </summary>
    string NameForViews { get; }

    /// <summary>
    /// Gets a value for whether the user may keep working in the CAD while an export runs.
    /// </summary>
    bool AllowCadInputDuringExport { get; }

    /// <summary>
    /// Gets a value for whether materials keep persistent ids across sessions.
    /// </summary>
    bool AreMaterialPersistentIdsSupported { get; }
}
