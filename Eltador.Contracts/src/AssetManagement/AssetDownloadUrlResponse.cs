/*
 * Serializable data holder pairing a Guid identifier with a URL string.
 */
using System;

namespace Eltador.AssetManagement
{
    [Serializable]
    public class AssetDownloadUrlResponse
    {
        public Guid Identifier { get; set; }
        public string Url { get; set; }
    }
}
