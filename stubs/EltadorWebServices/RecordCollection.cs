// Stands in for the product's web services: one collection of JSON records keyed by Guid, kept in insertion order.
using System.Text.Json.Nodes;

namespace EltadorWebServices;

public class RecordCollection
{
    private readonly Lock _lock = new();
    private readonly Dictionary<Guid, JsonObject> _records = new();
    private readonly List<Guid> _order = new();

    /// <summary>
    /// Called after a record was written, with true when it was new.
    /// </summary>
    public Action<JsonObject, bool> OnWrite { get; set; }

    public JsonObject Get(Guid guid)
    {
        lock (_lock)
        {
            return _records.TryGetValue(guid, out var record) ? (JsonObject)record.DeepClone() : null;
        }
    }

    public List<JsonObject> All()
    {
        lock (_lock)
        {
            return _order.Select(guid => (JsonObject)_records[guid].DeepClone()).ToList();
        }
    }

    /// <summary>
    /// Creates the record or sets the given non-null members on the one held; returns the result.
    /// </summary>
    public JsonObject Upsert(Guid guid, JsonObject values)
    {
        lock (_lock)
        {
            var created = !_records.TryGetValue(guid, out var record);
            if (created)
            {
                record = new JsonObject();
                _records[guid] = record;
                _order.Add(guid);
            }

            foreach (var (name, value) in values)
            {
                if (value != null)
                {
                    record[name] = value.DeepClone();
                }
            }

            record["Guid"] = guid.ToString();
            OnWrite?.Invoke(record, created);
            return (JsonObject)record.DeepClone();
        }
    }

    public bool Remove(Guid guid)
    {
        lock (_lock)
        {
            _order.Remove(guid);
            return _records.Remove(guid);
        }
    }
}
