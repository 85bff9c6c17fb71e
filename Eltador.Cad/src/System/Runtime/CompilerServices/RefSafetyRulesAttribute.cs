namespace System.Runtime.CompilerServices;

/// <summary>
/// Indicate what version of C# ref safety rules were used when compiling a module.
/// </summary>
#pragma warning disable CA1019 //override spec fields with ctor args
[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
internal sealed partial class RefSafetyRulesAttribute : Attribute
#pragma warning restore CA1019
{
    /// <summary>
    /// The constructor argument is stored as Version; a Version property is declared elsewhere in
    /// this partial class.
    /// </summary>
    public RefSafetyRulesAttribute(int version) => Version = version;
}
