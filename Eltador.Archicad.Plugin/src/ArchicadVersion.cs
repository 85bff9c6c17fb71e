namespace Eltador.Archicad.Plugin
{
  /// <summary>
  /// The host's version as its API reports it: main version, release (minor) and build number.
  /// </summary>
  public sealed record ArchicadVersion : CadVersion
  {
    public int Build { get; }

    public ArchicadVersion(int mainVersion, int releaseVersion, int build) : base(mainVersion, releaseVersion)
    {
      Build = build;
    }

    public override string ToSemanticString() => GetTwoDigitString();

    public override string ToInformationalString() => $"{GetTwoDigitString()} ({Build})";
  }
}
