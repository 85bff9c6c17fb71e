/*
 * Loads BimTrack projects for each hub the API client returns into an observable collection.
 * RefreshProjectsAsync clears the list, fetches the hubs, and then starts one project request per
 * hub in parallel. Each continuation adds its results through the dispatcher captured at
 * construction. ProjectViewModel pairs a hub with a project and converts explicitly to a
 * BimTrackProjectId.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Eltador.BimTrack.Integration;
using Eltador.BimTrack.Integration.DTOs;
using Eltador.Collaboration;
using Eltador.EltadorSettings;

namespace Eltador.Gui.BimTrack
{
    public class ProjectSelectViewModel
    {
        private readonly IBimTrackApiClient _apiClient;

        public ObservableCollection<ProjectViewModel> Projects { get; }
        
        private readonly Dispatcher _dispatcher;

        public ProjectViewModel? SelectedProject { get; set; }

        public CollaborationIssuesSource CurrentIssuesSource { get; }

        public ProjectSelectViewModel(IBimTrackApiClient apiClient, ICollaborationSettingsProvider collaborationSettingsProvider)
        {
            _apiClient = apiClient;
            CurrentIssuesSource = collaborationSettingsProvider.DocumentIssuesSource;
            Projects = new ObservableCollection<ProjectViewModel>();
            // Captures the constructing thread's dispatcher. The model must be created on the UI
            // thread for the continuations to modify Projects there.
            _dispatcher = Dispatcher.CurrentDispatcher;
        }
        
        public async Task RefreshProjectsAsync(CancellationToken cancellationToken)
        {
            // The list is emptied before the hubs arrive, so it stays empty until the first hub's
            // projects come in.
            Projects.Clear();
            var tasks = new List<Task>();
            foreach (var hub in await _apiClient.GetHubsAsync(cancellationToken))
            {
                tasks.Add(
                    _apiClient
                        .GetProjectsAsync(hub.Id, cancellationToken)
                        .ContinueWith(t =>
                        {
                            // Forward exceptions (ContinueWith swallows exceptions)
                            if (t.IsFaulted)
                                throw t.Exception.InnerException;

                            // Only run UI updates if t result is available
                            if (t.IsCompleted)
                                _dispatcher.Invoke(() =>
                                {
                                    // Checked on the dispatcher, so a run cancelled by a newer
                                    // refresh cannot add stale projects to the list the newer run
                                    // has just cleared.
                                    cancellationToken.ThrowIfCancellationRequested();
                                    foreach (var proj in t.Result)
                                    {
                                        Projects.Add(new ProjectViewModel(hub, proj));
                                    }
                                });
                        }, cancellationToken));
            }

            // Waits for every hub. A failure or cancellation from any hub surfaces to the caller,
            // while projects already added from other hubs stay in the list.
            await Task.WhenAll(tasks.ToArray());
        }
    }

    public struct ProjectViewModel
    {
        public BimTrackHub Hub { get; }

        public BimTrackProject Project { get; }

        /// <summary>
        /// Builds the project id from the hub id and the project id.
        /// </summary>
        public static explicit operator BimTrackProjectId? (ProjectViewModel vm)
        {
            return Equals(vm, null) ? null : new BimTrackProjectId(vm.Hub.Id, vm.Project.Id);
        }

        public ProjectViewModel(BimTrackHub hub, BimTrackProject project)
        {
            Hub = hub;
            Project = project;
        }
    }
}
