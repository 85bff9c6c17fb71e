namespace Eltador.Sketchup.Plugin
{
	/// <summary>
	/// The host's version as SketchUp gives it (Sketchup.version, e.g. "23.1.340").
	/// </summary>
	public sealed record SketchupVersion : CadVersion
	{
		public SketchupVersion(string version) : base(version)
		{
		}

		public override string ToSemanticString() => GetThreeDigitString();

		public override string ToInformationalString() => "SketchUp " + GetThreeDigitString();
	}
}
