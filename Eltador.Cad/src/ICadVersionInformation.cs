namespace Eltador.Cad;

/// <summary>
/// CAD version information from an <see cref="ICad"/> instance.
/// </summary>
public interface ICadVersionInformation
{
    /// <summary>
    /// Version text for semantic comparison. The string format is set by each host implementation.
    /// </summary>
    public string ToSemanticString();

    /// <summary>
    /// Free-form version text meant for display or logs, not for parsing or comparison.
    /// </summary>
    public string ToInformationalString();
}
