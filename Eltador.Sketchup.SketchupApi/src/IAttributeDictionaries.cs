using System.Collections.Generic;

namespace Eltador.Sketchup.SketchupApi.Sketchup
{
    /// <summary>
    /// The attribute dictionaries of an entity or model; the indexer returns null for a name that has none.
    /// </summary>
    public interface IAttributeDictionaries : IEntity, IEnumerable<IAttributeDictionary>
    {
        IAttributeDictionary this[string name] { get; }
    }
}
