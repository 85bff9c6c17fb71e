namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    /// A symbol instance in an asset's chain, with the scale the host applies to its definition.
    /// </summary>
    public record SymbolObject : HierarchyObject
    {
        public double SymbolScaleFactor { get; init; }
    }
}
