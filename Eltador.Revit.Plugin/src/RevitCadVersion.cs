namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// The host's version as Revit reports it: the version number (the year, e.g. "2025") and the build string.
    /// </summary>
    public sealed record RevitCadVersion : CadVersion
    {
        public string Build { get; }

        public RevitCadVersion(string versionNumber, string build) : base(versionNumber + ".0")
        {
            Build = build;
        }

        public override string ToSemanticString() => Major.ToString();

        public override string ToInformationalString() => $"{Major} ({Build})";
    }
}
