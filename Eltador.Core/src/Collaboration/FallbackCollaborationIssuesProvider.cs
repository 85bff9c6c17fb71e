/*
 * Stands in as an issues provider that performs no operation. Every load, save, delete, archive,
 * restore, resource and reset-point method throws NotSupportedException, while CanDeleteIssue,
 * CanArchiveIssue and CanRestoreIssue all return false. Only Document and Source carry data, and
 * both are fixed by the constructor, so the provider reports whichever source it was built with.
 * Callers should consult the Can checks or catch NotSupportedException before relying on any
 * operation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Cad.Documents;

namespace Eltador.Collaboration
{
    public class FallbackCollaborationIssuesProvider : ICollaborationIssuesProvider
    {
        public FallbackCollaborationIssuesProvider(ICadDocument document, CollaborationIssuesSource source)
        {
            // Both values are stored as given; neither is checked for null.
            Document = document;
            Source = source;
        }

        public ICadDocument Document { get; }
        public CollaborationIssuesSource Source { get; }
        /// <summary>
        /// No operation runs, so there is nothing to cancel.
        /// </summary>
        public bool SupportsCancellation => false;

        public Task<ICollaborationSnapshotData> LoadIssuesAsync(CollaborationIssuesScope issuesScope = CollaborationIssuesScope.Default, ICollaborationIssuesSortOption sortOption = null, CancellationToken cancellationToken = default)
        {
            // Loading throws as well, so not even an empty issue list can be obtained from this
            // provider.
            throw new NotSupportedException();
        }

        public Task<ICollaborationIssue> SaveIssueAsync(CollaborationIssueSaveArgs args, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        public Task<bool> DeleteIssueAsync(ICollaborationIssue issue, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        public Task<IArchivableCollaborationIssue> ArchiveIssueAsync(IArchivableCollaborationIssue issue, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        public Task<bool> TryClearAllIssuesAsync()
        {
            // Throws instead of reporting failure through its bool result, so a false return never
            // comes from here.
            throw new NotSupportedException();
        }

        public Task<CollaborationResourceData> LoadResourceAsync(Guid guid, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        public Task<CollaborationResourceData> LoadPreviewResourceAsync(Guid guid, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        public Task CreateResetPointAsync()
        {
            throw new NotSupportedException();
        }

        public Task<bool> RestoreDataFromResetPointAsync()
        {
            throw new NotSupportedException();
        }

        public ICollaborationIssue CreateIssue(ICollaborationIssue template)
        {
            // Creating an issue from a template also throws, so no new issue can start from this
            // provider.
            throw new NotSupportedException();
        }

        public Guid CreateResource(CollaborationResourceData data)
        {
            throw new NotSupportedException();
        }

        public void ClearIssueResources(ICollaborationIssue issue)
        {
            throw new NotSupportedException();
        }

        public void ApplyProjectDefaults(ICollaborationIssue issue)
        {
            throw new NotSupportedException();
        }

        public bool CanDeleteIssue(ICollaborationIssue issue)
        {
            // All three checks return false, consistent with the matching operations throwing.
            return false;
        }

        public bool CanArchiveIssue(IArchivableCollaborationIssue issue)
        {
            return false;
        }

        public bool CanRestoreIssue(IArchivableCollaborationIssue issue)
        {
            return false;
        }

        public Task<IArchivableCollaborationIssue> RestoreIssueAsync(IArchivableCollaborationIssue issue, CollaborationIssueState restoreState, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }
    }
}
