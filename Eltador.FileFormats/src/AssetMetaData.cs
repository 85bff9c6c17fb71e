/*
 * Holds an asset's outline and an optional JPEG thumbnail, stored as a private byte array that
 * stays empty until one is set.
 */
using System;
using System.IO;
using System.Linq;

namespace Eltador.FileFormats;

public class AssetMetaData
{
    private byte[] _thumbnailData = [];

    public AssetOutline AssetOutline { get; set; }
    public bool HasThumbnail => _thumbnailData.Length > 0;

    public MemoryStream GetThumbnail()
    {
        return new MemoryStream(_thumbnailData, writable: false);
    }

    public void SetThumbnail(Stream thumbnailDataStream)
    {
        if (!DataFormatVerifier.IsJpegData(thumbnailDataStream))
        {
            throw new ArgumentException("Data is not in jpeg format.");
        }

        // Copies what remains in the stream into a private array, so later changes to the caller's
        // stream leave the thumbnail unchanged.
        using var ms = new MemoryStream();
        thumbnailDataStream.CopyTo(ms);
        _thumbnailData = ms.ToArray();
    }

    public void CopyThumbnailFrom(AssetMetaData other)
    {
        // ToArray makes a separate copy, so the two instances never share one buffer.
        _thumbnailData = other._thumbnailData.ToArray();
    }
}
