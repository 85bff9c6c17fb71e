/*
 * Stores a single JSON-serialized value of T in each CAD document, under an identifier made from
 * the fixed id and an empty name. Reads go through the inner embedded-data store. Writes and
 * deletes are sent to it as one-operation batches. TryGetStoredData wraps the unguarded read with
 * an accessibility check and logs exceptions.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Newtonsoft.Json;

namespace Eltador;

public class SingletonCadEmbeddedData<T>
{
    private readonly ICadEmbeddedDataObjects _inner;

    private readonly Guid _id;

    private readonly ILogger _logger;

    public SingletonCadEmbeddedData(ICadEmbeddedDataObjects inner, Guid id, ILogger logger)
    {
        _inner = inner;
        _id = id;
        _logger = logger;
    }

    public bool UnsafeTryGetStoredData(ICadDocument document, out T data)
    {
        // Data is set to default first, so it holds default(T) whenever the method returns false
        // or the inner lookup throws.
        data = default(T);
        DataObject storedData = _inner.GetStoredData(document, new DataObjectIdentifier(_id, string.Empty));
        if (storedData != null)
        {
            data = Deserialize(storedData.Data);
            return true;
        }
        return false;
    }

    public bool TryGetStoredData(ICadDocument document, out T data)
    {
        data = default(T);
        // A null document counts as inaccessible, so both null and inaccessible documents return
        // false without touching the store.
        if (!document?.IsAccessible ?? true)
        {
            return false;
        }
        try
        {
            if (UnsafeTryGetStoredData(document, out data))
            {
                return true;
            }
        }
        catch (Exception exception)
        {
            _logger.LogException(exception);
        }
        return false;
    }

    public Task StoreDataAsync(ICadDocument document, T data)
    {
        return _inner.ExecuteOperationsAsync(document, [new SetEmbeddedDataOperation { DataObject = new DataObject(new DataObjectIdentifier(_id, string.Empty), Serialize(data)) }]);
    }

    public Task DeleteDataAsync(ICadDocument document)
    {
        return _inner.ExecuteOperationsAsync(document, [new DeleteEmbeddedDataOperation { Identifier = new DataObjectIdentifier(_id, string.Empty) }]);
    }

    /// <summary>
    /// Subclasses can override the JSON format; Deserialize must accept whatever Serialize
    /// produces.
    /// </summary>
    protected virtual string Serialize(T data)
    {
        return JsonConvert.SerializeObject(data);
    }

    protected virtual T Deserialize(string data)
    {
        return JsonConvert.DeserializeObject<T>(data);
    }
}
