using System;
using System.IO;
using Newtonsoft.Json;

namespace Eltador.Content
{
  public partial class NewContentItemManager
  {
    /// <summary>
    /// Rewrites the dates file of the content type in the form BuildIndex reads. A failed write is
    /// logged; the dates stay in memory.
    /// </summary>
    private void WriteNewItemsData(ContentType contentType)
    {
      var (path, dates) = _itemDates[contentType];
      try
      {
        // The per-user folder is made on the first write.
        _fileSystemProvider.CreateDirectory(Path.GetDirectoryName(path));
        using (var writer = new JsonTextWriter(new StreamWriter(_fileSystemProvider.Create(path))))
        {
          _serializer.Serialize(writer, dates);
        }
      }
      catch (Exception ex)
      {
        _logger.LogException(ex);
      }
    }
  }
}
