/*
 * Describes a panorama by licence id and user id, and says whether it is stereo.
 */
namespace Eltador.Panorama {
    public class PanoramaMetaData {
        public string LicenseId { get; set; }
        public string UserId { get; set; }
        public bool IsStereo { get; set; }
    }
}
