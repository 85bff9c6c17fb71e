/*
 * Keeps a per-document, in-memory copy of a Guid-to-string map that Revit stores as an extensible
 * storage entity on a DataStorage element found by name, and reports differences through
 * CacheChanged. GetPages and GetPage read only that copy. StorePageAsync and RemovePageAsync write
 * the element inside a transaction on the task scheduler, replace the cached entry, then raise an
 * event for their one change. Non-commit document changes are queued to HandleDocumentChanged,
 * which rebuilds the entry and diffs old against new, while synchronization replaces the entry
 * without any event.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;

namespace MaterialConversion
{
	public partial class ExtensibleStoragePageCache : IPageCache
	{
		public ExtensibleStoragePageCache(IHostRunner hostRunner, ITaskScheduler workQueue, UIApplication uiApplication, SchemaDefinition schemaDefinition, Logger eventDispatcher)
		{
			this.hostRunner = hostRunner;
			this.manager = workQueue;
			this.feedbackStructure = schemaDefinition;
			this.logger = eventDispatcher;
			// The handler is posted to the scheduler instead of running inside Revit's callback;
			// the task ExecuteAsync returns is not awaited.
			uiApplication.Application.DocumentChanged += (sender, args) => workQueue.ExecuteAsync(() => this.HandleDocumentChanged(args));
			uiApplication.Application.DocumentSynchronizedWithCentral += this.OnDocumentSynchronizedWithCentral;
			// Synchronization replaces the entry silently, so listeners get no CacheChanged for
			// pages changed that way.
			this.hostRunner.DocumentSynchronized += this.UpdateOnDocumentChanged;
		}

		/// <summary>
		/// Restricts added element ids to DataStorage before their names are compared.
		/// </summary>
		private static readonly ElementClassFilter dataStorageFilter = new ElementClassFilter(typeof(DataStorage));

		public event ChangedHandler2<StorageChangeSet> CacheChanged;

		private void UpdateOnDocumentChanged(object sender, DocumentSyncEventArgs args)
		{
			Document document = ((DocumentInfo)args.Document).Document;
			this.resources[args.Document] = this.CreateDictionary(document);
		}

		private async Task SaveDocument(Document document)
		{
			// Returning here keeps TryGetOurDataStorage from throwing ObjectDisposedException for
			// a closed document.
			if (!document.IsValidObject)
				return;

			DocumentInfo document2 = this.hostRunner.GetDocumentInfo(document);
			// The indexer needs an existing entry; ConcurrentDictionary throws
			// KeyNotFoundException otherwise.
			CacheEntry snapshot = this.resources[(DocumentKey)document2];
			CacheEntry snapshot2 = this.CreateDictionary(document);
			this.resources[(DocumentKey)document2] = snapshot2;
			await this.ApplyPageChanges(snapshot, snapshot2, document2);
		}

		private async Task HandleDocumentChanged(DocumentChangedEventArgs args)
		{
			// Commits return here, including those from StorePageAsync and RemovePageAsync, which
			// update the cache and raise their own events.
			if (args.Operation == UndoOperation.TransactionCommitted)
				return;

			Document document = args.GetDocument();
			DocumentInfo document2 = this.hostRunner.GetDocumentInfo(document);
			CacheEntry snapshot = this.resources[(DocumentKey)document2];
			// StorageId is null while no storage exists, so first creation is caught only by the
			// added-by-name check below.
			bool deleted = args.GetDeletedElementIds().Contains(snapshot.StorageId);
			bool modified = args.GetModifiedElementIds().Contains(snapshot.StorageId);
			bool added = args.GetAddedElementIds(dataStorageFilter).Any(id => document.GetElement(id).Name == this.feedbackStructure.StorageName);
			if (!(deleted | modified | added))
				return;

			// The new entry is stored before the diff is raised, so a later change compares
			// against it.
			CacheEntry snapshot2 = this.CreateDictionary(document);
			this.resources[(DocumentKey)document2] = snapshot2;
			await this.ApplyPageChanges(snapshot, snapshot2, document2);
		}

		private async Task ApplyPageChanges(CacheEntry oldDictionary, CacheEntry newDictionary, DocumentKey document)
		{
			// The tuple comes back as added, modified, removed, so Item2 holds the modified pairs.
			ValueTuple
			<IEnumerable<KeyValuePair<Guid, string>>,
			IEnumerable<KeyValuePair<Guid, string>>,
			IEnumerable<Guid>> tuple = SplitIntoStagesUsingDictionaries(oldDictionary.Snapshot, newDictionary.Snapshot);
			IEnumerable<KeyValuePair<Guid, string>> item = tuple.Item1;
			IEnumerable<KeyValuePair<Guid, string>> item2 = tuple.Item2;
			IEnumerable<Guid> item3 = tuple.Item3;
			IEnumerable<PageRecord> added = item.Select(pair => new PageRecord(document, pair.Key, pair.Value));
			IEnumerable<PageRecord> first = item2.Select(pair => new PageRecord(document, pair.Key, pair.Value));
			IEnumerable<PageReference> removed = item3.Select(guid => new PageReference(document, guid));
			StorageChangeSet update = new StorageChangeSet(document, added.ToArray<PageRecord>(), first.ToArray<PageRecord>(), removed.ToArray<PageReference>());
			// No event when the rebuilt map equals the old one, for example when an undo restores
			// identical values.
			if (!update.Added.Any<PageRecord>() && !update.Modified.Any<PageRecord>() && !update.Removed.Any<PageReference>())
				return;

			await EventDispatcher.RaiseAsync(this.CacheChanged, this, update, this.logger);
		}

		/// <summary>
		/// Diffs two maps by key. With previous {A:"x", B:"y"} and current {B:"z", C:"w"} the
		/// result is added C, modified B, removed A. The sequences are lazy and are read when the
		/// caller calls ToArray.
		/// </summary>
		private static ValueTuple<IEnumerable<KeyValuePair<TKey, TValue>>, IEnumerable<KeyValuePair<TKey, TValue>>, IEnumerable<TKey>> SplitIntoStagesUsingDictionaries<TKey, TValue>(IDictionary<TKey, TValue> previous, IDictionary<TKey, TValue> current)
		{
			IEnumerable<KeyValuePair<TKey, TValue>> added = current.Where(pair => !previous.ContainsKey(pair.Key));
			IEnumerable<TKey> removed = previous.Keys.Except(current.Keys);
			IEnumerable<KeyValuePair<TKey, TValue>> modified = current.Where(pair =>
			{
				TValue value;
				if (previous.TryGetValue(pair.Key, out value))
					return !object.Equals(value, pair.Value);
				return false;
			});
			return new ValueTuple<IEnumerable<KeyValuePair<TKey, TValue>>, IEnumerable<KeyValuePair<TKey, TValue>>, IEnumerable<TKey>>(added, modified, removed);
		}

		private CacheEntry CreateDictionary(Document document)
		{
			DataStorage storage;
			if (!this.TryGetOurDataStorage(document, out storage))
				return new CacheEntry(null, new Dictionary<Guid, string>());

			Schema schema = this.GetSchema();
			IDictionary<Guid, string> dictionary = storage.GetEntity(schema).Get<IDictionary<Guid, string>>(this.feedbackStructure.DictFieldName);
			return new CacheEntry(storage.Id, dictionary);
		}

		public PageRecord[] GetPages(DocumentKey document)
		{
			// Throws KeyNotFoundException if the document has no cache entry.
			return this.resources[document].Snapshot.Select(pair => new PageRecord(document, pair.Key, pair.Value)).ToArray<PageRecord>();
		}

		public PageRecord GetPage(PageReference itemReference)
		{
			string value;
			// An id missing from the cached map is rejected with ArgumentException.
			if (!this.resources[itemReference.Document].Snapshot.TryGetValue(itemReference.Id, out value))
				throw new ArgumentException(StringResources.ReadString(1980), StringResources.ReadString(2041));
			return new PageRecord(itemReference, value);
		}

		public async Task StorePageAsync(PageRecord item)
		{
			// Stays null when the stored value already equals item.Data, so rewriting the same
			// text raises no event.
			StorageChangeSet changeSet = null;
			await this.manager.RunAsync(delegate
			{
				Document document = ((DocumentInfo)item.Id.Document).Document;
				using (TransactionScope command = new TransactionScope(document, this.feedbackStructure.TransactionStoreName))
				{
					Schema schema = this.GetSchema();
					DataStorage storage;
					if (!this.TryGetOurDataStorage(document, out storage))
						storage = this.CreateOurDataStorage(document, schema);

					Entity entity = ((Element)storage).GetEntity(schema);
					IDictionary<Guid, string> snapshot = entity.Get<IDictionary<Guid, string>>(this.feedbackStructure.DictFieldName);
					string text;
					// An existing key with different text counts as modified; a new key counts as
					// added.
					if (snapshot.TryGetValue(item.Id.Id, out text))
					{
						if (text != item.Data)
							changeSet = new StorageChangeSet(item.Id.Document, new PageRecord[0], new PageRecord[] { item }, new PageReference[0]);
					}
					else
					{
						changeSet = new StorageChangeSet(item.Id.Document, new PageRecord[] { item }, new PageRecord[0], new PageReference[0]);
					}

					snapshot[item.Id.Id] = item.Data;
					entity.Set<IDictionary<Guid, string>>(this.feedbackStructure.DictFieldName, snapshot);
					((Element)storage).SetEntity(entity);
					// The cache is updated only after Commit returns, so a failed commit leaves
					// the old entry in place.
					command.Commit();

					// The cached snapshot is the same dictionary that was just written to the
					// entity.
					this.resources[item.Id.Document] = new CacheEntry(((Element)storage).Id, snapshot);
				}
			});

			if (changeSet == null)
				return;

			// The event is raised after the scheduled work finishes.
			await EventDispatcher.RaiseAsync(this.CacheChanged, this, changeSet, this.logger);
		}

		public async Task RemovePageAsync(PageReference item)
		{
			await this.manager.RunAsync(delegate
			{
				Document document = ((DocumentInfo)item.Document).Document;
				using (TransactionScope command = new TransactionScope(document, this.feedbackStructure.TransactionDeleteName))
				{
					DataStorage dataStorage;
					// A missing storage element or a missing key throws before Commit is reached.
					if (!this.TryGetOurDataStorage(document, out dataStorage))
						throw new ArgumentException(StringResources.ReadString(15011), StringResources.ReadString(2041));

					Schema schema = this.GetSchema();
					Entity entity = ((Element)dataStorage).GetEntity(schema);
					IDictionary<Guid, string> dictionary = entity.Get<IDictionary<Guid, string>>(this.feedbackStructure.DictFieldName);
					if (!dictionary.Remove(item.Id))
						throw new ArgumentException(StringResources.ReadString(15011), StringResources.ReadString(2041));

					entity.Set<IDictionary<Guid, string>>(this.feedbackStructure.DictFieldName, dictionary);
					((Element)dataStorage).SetEntity(entity);
					command.Commit();
					this.resources[item.Document] = new CacheEntry(((Element)dataStorage).Id, dictionary);
				}
			});

			// A successful removal always reports exactly one removed reference.
			await EventDispatcher.RaiseAsync(this.CacheChanged, this, new StorageChangeSet(item.Document, new PageRecord[0], new PageRecord[0], new PageReference[]
			{
				item
			}), this.logger);
		}

		private Schema GetSchema()
		{
			// Lookup finds the schema if it is already registered; otherwise Finish registers one
			// with a single Guid-to-string map field.
			Schema schema = Schema.Lookup(this.feedbackStructure.SchemaGuid);
			if (schema == null)
			{
				SchemaBuilder schemaBuilder = new SchemaBuilder(this.feedbackStructure.SchemaGuid);
				SchemaBuilder schemaBuilder2 = schemaBuilder.SetSchemaName(this.feedbackStructure.SchemaName);
				FieldBuilder fieldBuilder = schemaBuilder.AddMapField(this.feedbackStructure.DictFieldName, typeof(Guid), typeof(string));
				schema = schemaBuilder.Finish();
			}

			return schema;
		}

		private bool TryGetOurDataStorage(Document document, out DataStorage result)
		{
			if (document.IsValidObject)
			{
				FilteredElementCollector filteredElementCollector = new FilteredElementCollector(document);
				// Our storage is recognised only by its name, and the first match wins if several
				// share it.
				result = (DataStorage)filteredElementCollector.OfClass(typeof(DataStorage)).FirstOrDefault((Element element) => element.Name == this.feedbackStructure.StorageName);
				return result != null;
			}

			// An invalid document is reported as ObjectDisposedException instead of being
			// searched.
			throw new ObjectDisposedException(StringResources.ReadString(2066));
		}

		private DataStorage CreateOurDataStorage(Document document, Schema schema)
		{
			// The new element gets an empty map, so callers can read the field at once. Revit
			// allows document changes only inside an open transaction, and StorePageAsync calls
			// this within its TransactionScope.
			DataStorage dataStorage = DataStorage.Create(document);
			dataStorage.Name = this.feedbackStructure.StorageName;
			Entity entity = new Entity(schema);
			entity.Set<IDictionary<Guid, string>>(this.feedbackStructure.DictFieldName, new Dictionary<Guid, string>());
			((Element)dataStorage).SetEntity(entity);
			return dataStorage;
		}

		private readonly IHostRunner hostRunner;

		private readonly ITaskScheduler manager;

		private readonly SchemaDefinition feedbackStructure;

		private readonly Logger logger;

		/// <summary>
		/// One entry per document. It is written by event handlers and by the scheduled store and
		/// remove work, and read by GetPages, GetPage and the diff paths.
		/// </summary>
		private readonly ConcurrentDictionary<DocumentKey, CacheEntry> resources = new ConcurrentDictionary<DocumentKey, CacheEntry>();

		/// <summary>
		/// Pairs the storage element's id, or null when there is none, with the map read from it.
		/// The diff paths compare two such maps.
		/// </summary>
		private class CacheEntry
		{
			public CacheEntry(ElementId storageId, IDictionary<Guid, string> snapshot)
			{
				this.StorageId = storageId;
				this.Snapshot = snapshot;
			}

			public ElementId StorageId { get; }

			public IDictionary<Guid, string> Snapshot { get; }
		}
	}
}
