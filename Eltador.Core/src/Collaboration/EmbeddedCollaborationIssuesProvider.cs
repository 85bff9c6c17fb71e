/*
 * Keeps a document's collaboration issues as one embedded payload, and stores each issue image or
 * other resource as its own embedded object under a generated guid. LoadIssuesAsync reads the
 * payload into the in-memory issue list, id counter and states. SaveIssueAsync, DeleteIssueAsync
 * and SaveAllIssuesAsync change that state and write the whole payload back. Resources created
 * before an issue is saved sit in an IssueResourceTracker under temporary guids. They are written
 * to the document, under new guids, only when the issue is saved. Load should run before existing
 * issues are saved or deleted, since both look the issue up in the loaded list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;

namespace Eltador.Collaboration
{
    public class EmbeddedCollaborationIssuesProvider
        : EmbeddedDataProviderBase<EmbeddedIssuesData>, IEmbeddedCollaborationIssuesProvider
    {
        /// <summary>
        /// Fixed key under which the whole issues payload is read and written.
        /// </summary>
        private readonly Guid _issuesGuid = new Guid("{24FE920A-D560-4324-810A-C3DFF3315AAE}");
        private readonly IEmbeddedDataSerializer<CollaborationResourceData> _resourceSerializer;
        private readonly IssueResourceTracker _resourceTracker;
        private IEmbeddedDataResetPointToken _resetPointToken;
        private List<CollaborationIssue> _issues;
        /// <summary>
        /// Highest id handed out so far. It is persisted with the payload and never lowered by a
        /// delete, so ids are not reused.
        /// </summary>
        private int _maxId;
        /// <summary>
        /// Starts as the built-in state list and is replaced by whatever states the loaded or saved
        /// payload carries.
        /// </summary>
        private IReadOnlyCollection<CollaborationIssueState> _states;

        public CollaborationIssuesSource Source => CollaborationIssuesSource.Embedded;
        public bool SupportsCancellation => false;

        public EmbeddedCollaborationIssuesProvider(
            ICadDocument document,
            CollaborationIssuesSerializer issuesSerializer,
            ILogger logger,
            ICadEmbeddedDataObjects strategy
        ) : base(document, issuesSerializer, logger, strategy)
        {
            _resourceSerializer = issuesSerializer;
            _resourceTracker = new IssueResourceTracker();
            _issues = new List<CollaborationIssue>();
            _states = CollaborationIssueState.EltadorStates;
        }

        public ICollaborationIssue CreateIssue(ICollaborationIssue template)
        {
            // Copies id, external guid, author and creation date from the template; a template
            // without a state gets New.
            var issue = new CollaborationIssue(template.Id, template.ExternalGuid, template.Author,
                template.CreationDate, template);
            if (issue.State == null)
                issue.State = CollaborationIssueState.New;
            return issue;
        }

        public void ApplyProjectDefaults(ICollaborationIssue issue)
        {
        }

        public Task<ICollaborationSnapshotData> LoadIssuesAsync(CollaborationIssuesScope issuesScope = CollaborationIssuesScope.Default, ICollaborationIssuesSortOption sortOption = null, CancellationToken cancellationToken = default)
        {
            // With no stored payload an empty one is processed, so the issue list comes out empty.
            var data = TryGetPayload(_issuesGuid, out var embedded)
                ? embedded.Payload
                : new EmbeddedIssuesData(null, null);
            ProcessPayload(data);
            return Task.FromResult((ICollaborationSnapshotData)data);
        }

        private void ProcessPayload(EmbeddedIssuesData data)
        {
            // A null issue list becomes an empty list; entries are cast to CollaborationIssue, so
            // the payload must hold that concrete type.
            _issues = data.Issues?.Cast<CollaborationIssue>().ToList() ?? new List<CollaborationIssue>();
            _maxId = data.MaxId;
            _states = data.States;
        }

        public async Task<ICollaborationIssue> SaveIssueAsync(CollaborationIssueSaveArgs args, CancellationToken cancellationToken = default)
        {
            var issue = (CollaborationIssue)args.Issue;
            // New issues get an id one past _maxId and the current time as creation date; e.g.
            // with _maxId 7 the issue becomes id 8 and _maxId stays 8.
            if (issue.IsNewIssue())
            {
                issue = new CollaborationIssue(
                    ++_maxId,
                    issue.ExternalGuid,
                    issue.Author,
                    DateTimeOffset.Now,
                    issue
                );
                // The image guid must be a temporary one from CreateResource, since the tracker's
                // indexer throws KeyNotFoundException for an unknown key; the data is then written
                // under a fresh guid that replaces it on the issue.
                if (issue.Image != default)
                {
                    await SaveResourceAsync(_resourceTracker[issue.Image], out var finalGuid);
                    issue.Image = finalGuid;
                }
                _issues.Add(issue);
            }
            else
            {
                // The issue must already be in the loaded list: a missing id gives index -1 and
                // the list indexer then throws.
                var index = _issues.FindIndex(x => x.Id == issue.Id);
                var oldIssue = _issues[index];
                // Each resource property that differs from the stored issue is swapped through
                // UpdateResourceAsync, and the setter receives the guid it returns.
                foreach (var (setProperty, oldValue, newValue) in issue.GetResourceUpdateMethods(oldIssue))
                {
                    var updated = await UpdateResourceAsync(oldValue, newValue);
                    setProperty(updated);
                }
                _issues[index] = issue;
                issue.Touch();
            }
            // Blank or whitespace-only comments are not added.
            if(!string.IsNullOrWhiteSpace(args.Comment))
                await issue.Comments.AppendAsync(new CollaborationIssueComment(Guid.NewGuid(),args.Username, DateTimeOffset.Now, args.Comment));

            // The full list, counter and states are rewritten on every save, not just the changed
            // issue.
            var data = new EmbeddedIssuesData(_issues, _maxId, _states);
            await SetAsync(_issuesGuid, new EmbeddedData<EmbeddedIssuesData>(nameof(EmbeddedIssuesData), data));
            return issue;

            async Task<Guid> UpdateResourceAsync(Guid oldValue, Guid newValue)
            {
                // Equal guids keep the existing stored object; e.g. old A and new default deletes
                // A and returns default, which clears the property.
                if (oldValue == newValue)
                    return newValue;
                // delete old resource, if any
                if (oldValue != default)
                {
                    // An ArgumentException from the delete is swallowed, so a failed delete does
                    // not stop the new resource from being saved.
                    try
                    {
                        await Strategy.ExecuteOperationsAsync(Document, [new DeleteEmbeddedDataOperation { Identifier = new DataObjectIdentifier(oldValue, string.Empty) }]);
                    }
                    catch (ArgumentException)
                    {
                        // fail silently
                    }
                }
                // save new resource, if any, return original guid if no resource
                if (newValue != default)
                {
                    // The new guid is a temporary tracker key, so the data is saved under a fresh
                    // guid, and that guid replaces it on the issue.
                    await SaveResourceAsync(_resourceTracker[newValue], out var savedGuid);
                    return savedGuid;
                }
                return newValue;
            }
        }

        public async Task<bool> DeleteIssueAsync(ICollaborationIssue issue, CancellationToken cancellationToken = default)
        {
            // Tracked unsaved resources are dropped first, then each resource guid of the issue is
            // deleted from the document.
            ClearIssueResources(issue);
            foreach (var guid in issue.GetResourceGuids())
            {
                await DeleteAsync(guid);
            }

            // As in saving, the issue must be in the loaded list or RemoveAt throws for index -1;
            // once removal and the write succeed the result is true.
            var index = _issues.FindIndex(x => x.Id == issue.Id);
            _issues.RemoveAt(index);
            var data = new EmbeddedIssuesData(_issues, _maxId, _states);
            await SetAsync(_issuesGuid, new EmbeddedData<EmbeddedIssuesData>(nameof(EmbeddedIssuesData), data));
            return true;
        }

        /// <summary>
        /// Archiving and restoring always throw; CanArchiveIssue and CanRestoreIssue report false
        /// to match.
        /// </summary>
        public Task<IArchivableCollaborationIssue> ArchiveIssueAsync(IArchivableCollaborationIssue issue, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        public Task<IArchivableCollaborationIssue> RestoreIssueAsync(IArchivableCollaborationIssue issue, CollaborationIssueState restoreState, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        public async Task SaveAllIssuesAsync(EmbeddedIssuesData data)
        {
            // The payload is written first, then the in-memory list, counter and states are taken
            // from the same data.
            await SetAsync(_issuesGuid, new EmbeddedData<EmbeddedIssuesData>(nameof(EmbeddedIssuesData), data));
            ProcessPayload(data);
        }

        public Task<bool> TryClearAllIssuesAsync()
        {
            // Every stored object's key is gathered before the background task starts, and each
            // object is then deleted in turn.
            var allGuids = GetAllStoredData().Select(x => x.Key).ToList();
            return Task.Run(async () =>
            {
                foreach (var guid in allGuids)
                {
                    try
                    {
                        await Strategy.ExecuteOperationsAsync(Document, [new DeleteEmbeddedDataOperation { Identifier = new DataObjectIdentifier(guid, string.Empty) }]);
                    }
                    catch (ArgumentException)
                    {
                        // The first ArgumentException stops the loop and returns false: objects
                        // deleted so far stay deleted and the in-memory issues are not reset.
                        return false;
                    }
                }

                // After a clear, _issues is empty until the next load or
                // SaveAllIssuesAsync.
                _issues = new List<CollaborationIssue>();
                _maxId = 0;
                _states = CollaborationIssueState.EltadorStates;
                return true;
            });
        }

        public Guid CreateResource(CollaborationResourceData data)
        {
            return _resourceTracker.CreateResource(data);
        }

        public void ClearIssueResources(ICollaborationIssue issue)
        {
            _resourceTracker.ClearIssueResources(issue);
        }

        public Task<CollaborationResourceData> LoadResourceAsync(Guid guid, CancellationToken cancellationToken = default)
        {
            return Task.Run(() =>
            {
                // Unsaved tracked resources take precedence over stored ones; a guid found in
                // neither place yields default.
                if (_resourceTracker.TryGetValue(guid, out var tracked))
                    return tracked;
                var resource = Strategy.GetStoredData(Document, new DataObjectIdentifier(guid, string.Empty));
                return resource is null
                    ? default
                    : _resourceSerializer.Deserialize(resource.Data).Payload;
            });
        }

        /// <summary>
        /// Previews load the same full resource.
        /// </summary>
        Task<CollaborationResourceData> ICollaborationIssuesProvider.LoadPreviewResourceAsync(Guid guid, CancellationToken cancellationToken) => LoadResourceAsync(guid, cancellationToken);

        public Task SaveResourceAsync(CollaborationResourceData data, out Guid guid)
        {
            // The guid is set before the write task starts, so callers can use it at once; the
            // copy in localGuid is needed because a lambda cannot capture an out parameter.
            var localGuid = guid = Guid.NewGuid();
            return Task.Run(async () =>
            {
                var content = _resourceSerializer.Serialize(new EmbeddedData<CollaborationResourceData>(data.Name, data));
                await Strategy.ExecuteOperationsAsync(Document, [new SetEmbeddedDataOperation { DataObject = new DataObject(new DataObjectIdentifier(localGuid, string.Empty), content) }]);
            });
        }

        Task ICollaborationIssuesProvider.CreateResetPointAsync()
        {
            // The token is kept so that the parameterless RestoreDataFromResetPointAsync restores
            // to the most recent reset point.
            return Task.Run(async () => { _resetPointToken = await CreateResetPointAsync(); });
        }

        public Task<bool> RestoreDataFromResetPointAsync()
        {
            return RestoreDataFromResetPointAsync(_resetPointToken);
        }

        public bool CanDeleteIssue(ICollaborationIssue issue)
        {
            // Deletion is always allowed, while archive and restore are never offered because
            // those methods throw.
            return true;
        }

        public bool CanArchiveIssue(IArchivableCollaborationIssue issue)
        {
            return false;
        }

        public bool CanRestoreIssue(IArchivableCollaborationIssue issue)
        {
            return false;
        }
    }
}
