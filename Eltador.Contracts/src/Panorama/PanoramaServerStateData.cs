/*
 * Reports a panorama view's server state: status flags, a view count and last-view text.
 */
namespace Eltador.Panorama {
    public class PanoramaServerStateData {
        public string ViewId { get; set; }
        /// <summary>
        /// Starts true, unlike the other flags, which default to false.
        /// </summary>
        public bool IsValid { get; set; } = true;
        public bool IsDeleted { get; set; }
        public bool IsTrial { get; set; }
        public int ViewCount { get; set; }
        public string LastView { get; set; }
    }
}
