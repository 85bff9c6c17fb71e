using System;
using System.Threading;
using System.Threading.Tasks;

using Eltador.Cad.Documents;

namespace Eltador.Collaboration
{
    /// <summary>
    /// Interface for providing and managing collaboration issues.
    /// </summary>
    public interface ICollaborationIssuesProvider
    {
        /// <summary>
        /// Gets the Document the Provider belongs to.
        /// </summary>
        ICadDocument Document { get; }

        /// <summary>
        /// Gets the source location of the collaboration issues.
        /// </summary>
        CollaborationIssuesSource Source { get; }

        /// <summary>
        /// Gets a value indicating whether the provider supports cancellation.
        /// </summary>
        bool SupportsCancellation { get; }

        /// <summary>
        /// Creates the issue.
        /// </summary>
        ICollaborationIssue CreateIssue(ICollaborationIssue template);

        /// <summary>
        /// Creates the resource.
        /// </summary>
        Guid CreateResource(CollaborationResourceData data);

        /// <summary>
        /// Clears the resources associated with a specific collaboration issue.
        /// </summary>
        /// <remarks>This method retrieves and clears resources related to the provided collaboration
        /// issue. The specific resources cleared depend on the implementation and the nature of the collaboration
        /// issue.</remarks>
        /// <param name="issue">The collaboration issue whose resources are to be cleared.</param>
        void ClearIssueResources(ICollaborationIssue issue);

        /// <summary>
        /// Applies default settings to the specified collaboration issue.
        /// </summary>
        /// <param name="issue">The collaboration issue to which the default settings will be applied.</param>
        void ApplyProjectDefaults(ICollaborationIssue issue);

        /// <summary>
        /// Asynchronously loads collaboration issues within the specified scope and sorts them according to the
        /// provided sorting options.
        /// </summary>
        /// <param name="issuesScope">Specifies which set of collaboration issues to load. Use this parameter to filter the retrieved issues by
        /// their current state or category.</param>
        /// <param name="sortOption">The sorting criteria to apply to the loaded collaboration issues. If null, the default sort order for the
        /// selected scope is used.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation before it completes.</param>
        /// <returns>A task that represents the asynchronous operation. The result contains a snapshot of the collaboration
        /// issues matching the specified scope and sort order.</returns>
        Task<ICollaborationSnapshotData> LoadIssuesAsync(
            CollaborationIssuesScope issuesScope = CollaborationIssuesScope.Default,
            ICollaborationIssuesSortOption sortOption = default,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Saves the issue asynchronously.
        /// </summary>
        /// <param name="args">The arguments required to save the issue.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the asynchronous operation.</param>
        Task<ICollaborationIssue> SaveIssueAsync(
            CollaborationIssueSaveArgs args,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Determines whether the specified collaboration issue can be deleted.
        /// </summary>
        /// <param name="issue">The collaboration issue.</param>
        /// <returns>
        ///   <c>true</c> if the specified issue can be deleted; otherwise, <c>false</c>.
        /// </returns>
        bool CanDeleteIssue(ICollaborationIssue issue);

        /// <summary>
        /// Deletes the issue asynchronously.
        /// </summary>
        /// <param name="issue">The collaboration issue to be deleted.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the asynchronous operation.</param>
        Task<bool> DeleteIssueAsync(
            ICollaborationIssue issue,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Clears all issues asynchronously.
        /// </summary>
        Task<bool> TryClearAllIssuesAsync();

        /// <summary>
        /// Determines whether the specified issue can be archived.
        /// </summary>
        bool CanArchiveIssue(IArchivableCollaborationIssue issue);

        /// <summary>
        /// Archives the issue asynchronously.
        /// </summary>
        /// <param name="issue">The issue to be archived.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the asynchronous operation.</param>
        Task<IArchivableCollaborationIssue> ArchiveIssueAsync(
            IArchivableCollaborationIssue issue,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Determines whether the specified archivable collaboration issue can be restored.
        /// </summary>
        /// <param name="issue">The collaboration issue.</param>
        /// <returns>
        ///   <c>true</c> if the specified issue can be restored; otherwise, <c>false</c>.
        /// </returns>
        bool CanRestoreIssue(IArchivableCollaborationIssue issue);

        /// <summary>
        /// Restores the issue asynchronously.
        /// </summary>
        /// <param name="issue">The collaboration issue.</param>
        /// <param name="restoreState">The restore state.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the asynchronous operation.</param>
        Task<IArchivableCollaborationIssue> RestoreIssueAsync(
            IArchivableCollaborationIssue issue,
            CollaborationIssueState restoreState,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Loads the resource asynchronously.
        /// </summary>
        Task<CollaborationResourceData> LoadResourceAsync(
            Guid guid,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Loads a preview version of the resource associated with the specified globally unique identifier (GUID)
        /// asynchronously.
        /// </summary>
        /// <remarks>The preview resource may be a reduced or watermarked version, depending on the
        /// implementation. This method is suitable for scenarios where only a preview is required, such as rendering
        /// thumbnails or temporary displays.</remarks>
        /// <param name="guid">The unique identifier of the resource to load.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the asynchronous operation.</param>
        /// <returns>A task that represents the asynchronous operation. The result contains the resource data of the preview
        /// version.</returns>
        Task<CollaborationResourceData> LoadPreviewResourceAsync(
            Guid guid,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Asynchronously creates a data snapshot for later restoration, allowing recovery to a previously saved state
        /// if needed.
        /// </summary>
        /// <remarks>Use this method to capture the current state of data before performing operations
        /// that may need to be undone. If no data exists at the time of the call, the operation does nothing. The
        /// reset point can be used with <see cref="RestoreDataFromResetPointAsync"/> to revert the data to the captured
        /// snapshot. Multiple calls may result in replacing any previous reset point.</remarks>
        /// <returns>A task that represents the asynchronous operation.</returns>
        Task CreateResetPointAsync();

        /// <summary>
        /// Restores the data to the state saved at the most recent reset point asynchronously.
        /// </summary>
        /// <remarks>Use this method to revert all changes made since the last reset point was created.
        /// If no reset point is available, the method does nothing and returns false. This operation may overwrite
        /// current data with the saved state.</remarks>
        /// <returns>A task that represents the asynchronous operation. The task result is <see langword="true"/> if the data was
        /// successfully restored; otherwise, <see langword="false"/>.</returns>
        Task<bool> RestoreDataFromResetPointAsync();
    }
}
