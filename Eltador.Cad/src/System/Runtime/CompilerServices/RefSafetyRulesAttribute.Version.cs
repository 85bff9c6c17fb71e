namespace System.Runtime.CompilerServices;

/// <summary>
/// The second half of <see cref="RefSafetyRulesAttribute"/>: the ref safety rules version its
/// constructor stores.
/// </summary>
internal sealed partial class RefSafetyRulesAttribute
{
    public int Version { get; }
}
