using Eltador.Cad.Documents;

namespace Eltador.Cad.Assets
{
    /// <summary>
    /// A family of a document, identified by its name.
    /// </summary>
    public record Family
    {
        public required ICadDocument Document { get; init; }
        public required string Name { get; init; }
    }
}
