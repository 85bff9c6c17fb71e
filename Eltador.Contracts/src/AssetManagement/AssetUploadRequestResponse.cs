/*
 * Serializable data holder pairing a Guid identifier with a target URI string.
 */
using System;

namespace Eltador.AssetManagement
{
    [Serializable]
    public class AssetUploadRequestResponse
    {
        public Guid Identifier { get; set; }
        public string TargetUri { get; set; }
    }
}
