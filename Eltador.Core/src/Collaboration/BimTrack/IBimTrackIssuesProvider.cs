using Eltador.BimTrack.Integration;
using Eltador.BimTrack.Integration.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.Collaboration.BimTrack
{
	/// <summary>
	/// Provides collaboration issues from a BIM Track project.
	/// </summary>
	public interface IBimTrackIssuesProvider : ICollaborationIssuesProvider, ICollaborationIssueValidator
	{
		/// <summary>
		/// Gets the identifier of the hub and project.
		/// </summary>
		BimTrackProjectId HubAndProjectId { get; }

		/// <summary>
		/// Gets the name of the hub.
		/// </summary>
		string HubName { get; }

		/// <summary>
		/// Gets the name of the project.
		/// </summary>
		string ProjectName { get; }

		/// <summary>
		/// Fetches the hub details for HubAndProjectId from BIM Track.
		/// </summary>
		Task<BimTrackHub> GetHubDataAsync(CancellationToken cancellationToken = default);

		/// <summary>
		/// Fetches the project details for HubAndProjectId; both fetches take a cancellation token
		/// for the remote call.
		/// </summary>
		Task<BimTrackProject> GetProjectDataAsync(CancellationToken cancellationToken = default);
	}
}
