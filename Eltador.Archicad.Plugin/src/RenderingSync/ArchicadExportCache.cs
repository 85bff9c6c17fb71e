/*
 * Keeps, per element Guid, the generation id, export info and exported model instance last
 * recorded for that element. SetOrAdd replaces any earlier entry, Remove drops one, GetValue and
 * TryGetValue read one, and UpdateWith merges another cache into this one.
 */
namespace Eltador.Archicad.Plugin.RenderingSync;

using System.Diagnostics;
using Eltador.Cad.ExportedWorld;

public class ArchicadExportCache
{
    /// <summary>
    /// One entry per Guid; the latest SetOrAdd or UpdateWith for a Guid wins.
    /// </summary>
    private readonly Dictionary<Guid, Entry> _dictionary = new();

    [DebuggerDisplay($"{{{nameof(Info)}}} - GenId {{{nameof(Entry.GenId)}}} - Instance {{{nameof(Instance)}.{nameof(Instance.Id)}}}")]
    private class Entry
    {
        public required uint GenId { get; init; }
        public required ExportElementInfo Info { get; init; }
        public ExportedModelInstance? Instance { get; init; }
    }

    public void SetOrAdd(Guid guid, uint genId, ExportElementInfo info, ExportedModelInstance instance)
    {
        _dictionary[guid] = new Entry
        {
            GenId = genId,
            Info = info,
            Instance = instance,
        };
    }

    public void Remove(Guid guid)
    {
        _dictionary.Remove(guid);
    }

    public (uint GenId, ExportElementInfo Info, ExportedModelInstance instance)? GetValue(Guid guid)
    {
        if (_dictionary.TryGetValue(guid, out var entry))
        {
            return (entry.GenId, entry.Info, entry.Instance!);
        }

        return null;
    }

    public bool TryGetValue(Guid guid, out uint genId, out ExportElementInfo info, out ExportedModelInstance? instance)
    {
        if (_dictionary.TryGetValue(guid, out var entry))
        {
            genId = entry.GenId;
            info = entry.Info;
            instance = entry.Instance;
            return true;
        }

        // On a miss the outs become 0, default and null, so callers must check the returned bool
        // first.
        genId = 0;
        info = default;
        instance = null;
        return false;
    }

    public void UpdateWith(ArchicadExportCache other)
    {
        // A Guid present in both caches takes other's entry, and entries only in this cache stay.
        // Entry objects are shared, not copied, and their init-only properties cannot be changed
        // through either cache.
        foreach (var (guid, value) in other._dictionary)
        {
            _dictionary[guid] = value;
        }
    }
}
