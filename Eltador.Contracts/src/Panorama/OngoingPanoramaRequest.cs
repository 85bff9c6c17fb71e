/*
 * Holds a panorama's Guid view key alongside its view, delete and upload link strings.
 */
using System;

namespace Eltador.Panorama {
    public class OngoingPanoramaRequest
    {
        public Guid ViewKey { get; set; }
        public string ViewLink { get; set; }
        public string DeleteLink { get; set; }
        public string UploadUrl { get; set; }
    }
}
