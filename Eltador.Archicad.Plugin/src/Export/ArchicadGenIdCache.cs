/*
 * Maps element GUIDs to a uint GenId and the ExportedModelInstance built for them. Both values are
 * kept in one private Entry, so they are set, replaced and removed together.
 */
using System;
using System.Collections.Generic;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Archicad.Plugin.Export
{
    public class ArchicadGenIdCache
    {
        private readonly Dictionary<Guid, Entry> _dictionary = new Dictionary<Guid, Entry>();

        public void SetOrAdd(Guid guid, uint genId, ExportedModelInstance instance)
        {
#pragma warning disable CS0618
            // The indexer assignment replaces any entry already stored for the GUID instead of
            // throwing.
            _dictionary[guid] = new Entry {GenId = genId, Instance = instance};
#pragma warning restore CS0618
        }

        public void Remove(Guid guid)
        {
            // Removing an unknown GUID does nothing.
            _dictionary.Remove(guid);
        }

        public bool TryGetValue(Guid guid, out uint genId, out ExportedModelInstance instance)
        {
            if (_dictionary.TryGetValue(guid, out var entry))
            {
                genId = entry.GenId;
                instance = entry.Instance;
                return true;
            }

            // On a miss both outputs get their defaults, 0 and null, so callers must check the
            // return value before trusting the GenId.
            genId = 0;
            instance = null;
            return false;
        }
        
        private class Entry
        {
            public uint GenId { get; init; }

            public ExportedModelInstance Instance { get; init; }
        }
    }
}
