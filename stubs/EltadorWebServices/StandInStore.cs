// Stands in for the product's web services: the in-memory data of the stand-in server.
using System.Collections.Concurrent;

namespace EltadorWebServices;

public class StandInStore
{
    private readonly ConcurrentDictionary<string, RecordCollection> _collections = new();

    /// <summary>
    /// User name to password, filled by the tests' seeding call.
    /// </summary>
    public ConcurrentDictionary<string, string> Users { get; } = new();

    /// <summary>
    /// Issued token to user name.
    /// </summary>
    public ConcurrentDictionary<string, string> Tokens { get; } = new();

    /// <summary>
    /// Uploaded files (thumbnails, outlines, render data, icons, packages) by key.
    /// </summary>
    public ConcurrentDictionary<string, byte[]> Blobs { get; } = new();

    public RecordCollection Collection(string name) => _collections.GetOrAdd(name, _ => new RecordCollection());
}
