/*
 * Describes one update: its release kind and importance, its version string, its notification
 * texts and its download URL.
 */
namespace Eltador.UpdateNotifications {
	public class UpdateDataResponse {
		public ReleaseKind Kind { get; set; }
		public bool IsImportant { get; set; }
		public string Version { get; set; }
		public string[] Notifications { get; set; }
		public string DownloadUrl { get; set; }
        }
}
