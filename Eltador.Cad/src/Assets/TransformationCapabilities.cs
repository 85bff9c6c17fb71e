namespace Eltador.Cad.Assets
{
    /// <summary>
    /// The transformations the CAD can apply to placed assets; each is unsupported unless set.
    /// </summary>
    public sealed record TransformationCapabilities
    {
        public bool NonUniformScaling { get; init; }
        public bool Mirroring { get; init; }
        public bool ArbitraryMatrix { get; init; }
    }
}
