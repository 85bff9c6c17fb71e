/*
 * Tracks, for assets and materials, the day each item id was first registered, and reports an item
 * as new for seven days after that. The constructor loads one JSON id-to-date map per content type
 * from that type's user settings directory. A missing or unreadable file gives an empty map.
 * RegisterNewItems stamps unseen ids with today's date; on an empty map it stamps them with
 * DateTime.MinValue instead, so they never count as new. IsNew and GetNewItems read the same
 * shared maps, so an id is reported only after RegisterNewItems has stamped it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eltador.Assets;
using Eltador.FileSystem;
using Eltador.Materials.Library;
using Newtonsoft.Json;

namespace Eltador.Content
{
  public partial class NewContentItemManager : INewContentItemManager
  {
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly ILogger _logger;
    private readonly JsonSerializer _serializer;

    /// <summary>
    /// Holds, per content type, the file path the map came from and the map itself.
    /// RegisterNewItems changes the map in place, so the path stays paired with it. Only Asset and
    /// Material get entries, so any other type throws KeyNotFoundException in every method below.
    /// </summary>
    private readonly Dictionary<ContentType, (string path,
      Dictionary<Guid, DateTime> dates)>
      _itemDates;

    public NewContentItemManager(AssetEnvironment assetEnvironment, MaterialEnvironment materialEnvironment,
                                 IFileSystemProvider fileSystemProvider, ILogger logger)
    {
      _fileSystemProvider = fileSystemProvider;
      _logger = logger;
      _serializer = new JsonSerializer();
      _itemDates = new Dictionary<ContentType, (string, Dictionary<Guid, DateTime>)>();

      BuildIndex(ContentType.Asset, Path.Combine(assetEnvironment.UserSettingsDirectory, "assetDates.json"));
      BuildIndex(ContentType.Material, Path.Combine(materialEnvironment.UserSettingsDirectory, "materialDates.json"));
    }

    private void BuildIndex(ContentType contentType, string path)
    {
      var dic = new Dictionary<Guid, DateTime>();
      if (_fileSystemProvider.Exists(path))
      {
        try
        {
          using (var jsonTextReader = new JsonTextReader(new StreamReader(_fileSystemProvider.OpenRead(path))))
          {
            // A JSON null literal deserializes to null and is replaced by an empty map, which then
            // takes the first-start branch of RegisterNewItems.
            dic = _serializer.Deserialize<Dictionary<Guid, DateTime>>(jsonTextReader) ??
                  new Dictionary<Guid, DateTime>();
          }
        }
        catch (Exception ex)
        {
          // A parse or read failure is only logged. dic stays empty, so this type behaves as on a
          // first start.
          _logger.LogException(ex);
        }
      }

      // The entry is stored even when the file is missing, so later lookups for this type do not
      // throw.
      _itemDates[contentType] = (path, dic);
    }

    public IEnumerable<Guid> GetNewItems(ContentType contentType)
    {
      // ToArray takes a snapshot, so the result is not affected if RegisterNewItems later changes
      // the same map.
      return _itemDates[contentType].dates.Keys.Where(id => IsNew(contentType, id)).ToArray();
    }

    public bool IsNew(ContentType contentType, Guid id)
    {
      // items with no ticks are old. 
      if (_itemDates[contentType].dates.TryGetValue(id, out var date))
      {
        // Stored dates are DateTime.Today values, so the difference is whole days. For example, an
        // item stamped 6 days ago gives 6 < 7 and counts as new, while 7 days ago does not.
        // DateTime.MinValue gives a huge span and is always old.
        return (DateTime.Today - date).Days < 7;
      }

      return false;
    }

    public void RegisterNewItems(ContentType contentType, IEnumerable<Guid> ids)
    {
      var data = _itemDates[contentType].dates;
      var writeNeeded = false;

      // Handle assets as "old"
      // This happens if there is no asstdate file, indicating a first start of Eltador
      if (data.Count == 0) 
      {
        foreach (var id in ids)
        {
          // MinValue marks every id present at first start as old, while still recording it. Later
          // registrations then go down the else branch.
          data[id] = DateTime.MinValue;
        }
        
        writeNeeded = true;
      }
      else
      {
      var now = DateTime.Today;

      foreach (var id in ids)
      {
        // Ids that are already known keep their first date, so registering them again does not
        // restart their seven-day window.
        if (!data.ContainsKey(id))
        {
          data[id] = now;
          writeNeeded = true;
        }
      }
      }

      if (writeNeeded)
      {
        // WriteNewItemsData is called for this content type only, and only when the map actually
        // changed.
        WriteNewItemsData(contentType);
      }
    }
  }
}
