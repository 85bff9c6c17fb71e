using Eltador.BimTrack.Integration;
using Eltador.Collaboration;

namespace Eltador.EltadorSettings
{
	/// <summary>
	/// Describes an object that can returns a collaboration issues provider (and optionally a validator instance) given a document's configuration.
	/// </summary>
	public interface ICollaborationSettingsProvider
	{
		/// <summary>
		/// Gets or sets user's username.
		/// </summary>
		string Username { get; set; }

		/// <summary>
		/// Gets or sets the source of issues for the current active document (either <see cref="CollaborationIssuesSource.Embedded"/> or <see cref="CollaborationIssuesSource.BimTrack"/>).
		/// </summary>
		/// <returns><see cref="CollaborationIssuesSource"/></returns>
		CollaborationIssuesSource DocumentIssuesSource { get; set; }

		/// <summary>
		/// Returns the BimTrack project id for the current document (if any).
		/// </summary>
		/// <returns><see cref="BimTrackProjectId"/></returns>
		BimTrackProjectId BimTrackProject { get; set; }
	}
}
