/*
 * Mapped material metadata; Thumbnail holds downloaded bytes, or null if the download failed.
 */
using System.Globalization;

namespace Eltador.MaterialDeployment.Adapter.DTOs;

public class MaterialMetaData
{
    public Guid Guid { get; set; }

    public string Name { get; set; }

    public byte[] Thumbnail { get; set; }

    public int Revision { get; set; }

    public CultureInfo Language { get; set; }
}
