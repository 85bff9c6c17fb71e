/*
 * Keeps an in-memory copy of the text values stored in the SketchUp model's attribute
 * dictionaries, keyed by GUID and scope, and serves reads from that copy under a reader-writer
 * lock. Writes and deletes are sent to the CAD dispatcher and run as undoable model operations,
 * and they do not touch the cache themselves. The model and entity observer callbacks flag changes
 * instead, and on commit, undo or redo the dictionaries are read again and passed to
 * UpdateAllData. Opening a document rebuilds the cache and the observer set for that document, and
 * every public access checks the caller's document against the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Localization;
using Eltador.Sketchup.SketchupApi.Sketchup;
using JetBrains.Annotations;

namespace Eltador.Sketchup.Plugin
{
	[UsedImplicitly]
	public partial class SketchupEmbeddedDataObjects : ICadEmbeddedDataObjects, IModelObserver, IEntityObserver
	{
		/// <summary>
		/// Base name of the attribute dictionaries; a scoped dictionary is this name, the separator
		/// and the scope.
		/// </summary>
		private readonly string _dictionaryName;
		private readonly ILogger _logger;
		private readonly ICadDispatcher _cadDispatcher;
		private readonly ReaderWriterLockSlim _dataLock = new ReaderWriterLockSlim();
		/// <summary>
		/// Set by the entity observer callbacks when an observed dictionary changes or is erased;
		/// cleared on document open, on abort and when a commit reads the data again.
		/// </summary>
		private bool _isAttributeModified;
		/// <summary>
		/// Cache of all stored values keyed by (GUID, scope), where the base dictionary has the
		/// empty scope; it is replaced as a whole under the write lock.
		/// </summary>
		private Dictionary<(Guid, string), string> _cachedData;
		/// <summary>
		/// Dictionaries this instance already observes, so AddObserver is called at most once per
		/// dictionary; reset when a document opens.
		/// </summary>
		private HashSet<IAttributeDictionary> _observedDictionaries;
		private ICadDocument _currentDocument;

		/// <summary>
		/// Dictionary name and a given scope is separated by this character, e.g. "Eltador3D*Scope1".
		/// </summary>
		internal const char ScopeSeparator = '*';

		public SketchupEmbeddedDataObjects(
			EmbeddedDataObjectConfiguration configuration,
			ILogger logger,
			ICadDispatcher cadDispatcher,
			ISketchupDocuments documents)
		{
			_dictionaryName = configuration.DictionaryName;
			_logger = logger;
			_cadDispatcher = cadDispatcher;

			// Subscribes first and then handles a document that is already open; SingleOrDefault
			// throws if more than one document is open.
			documents.DocumentOpening += OnDocumentOpening;

			var sketchupDocument = documents.GetAllDocuments().SingleOrDefault();
			if (sketchupDocument != null)
			{
				OnDocumentOpening(this, new DocumentOpenedEventArgs {Document = sketchupDocument});
			}
		}

		private void OnDocumentOpening(object sender, DocumentOpenedEventArgs e)
		{
			var model = ((SketchupDocument) e.Document).Model;

			model.AddObserver(this);

			_observedDictionaries = new HashSet<IAttributeDictionary>();
			var allAttributeDictionaries = GetAllAttributeDictionaries(model);

			// Reading and observing run outside the lock, and only the swap of document and cache
			// below takes the write lock, so readers see either the old pair or the new pair.
			var data = ReadAllData(allAttributeDictionaries);
			ObserveAttributeDictionaries(allAttributeDictionaries);

			// Removing and re-adding makes this instance the most recently added observer of the
			// model.
			MoveModelObserverToTheEnd(model);

			_isAttributeModified = false;
			_dataLock.EnterWriteLock();
			try
			{
				_currentDocument = e.Document;
				_cachedData = data;
			}
			finally
			{
				_dataLock.ExitWriteLock();
			}
		}

		public DataObject[] GetAllStoredData(ICadDocument document)
		{
			_dataLock.EnterReadLock();
			try
			{
				VerifyAccess(document);
				// Copies the cache into a new array while the read lock is held, so callers get a
				// snapshot; VerifyAccess runs first, so a document other than the current one
				// throws before the cache is read.
				return _cachedData.Select(x => new DataObject(new DataObjectIdentifier(x.Key.Item1, x.Key.Item2), x.Value))
					.ToArray();
			}
			finally
			{
				_dataLock.ExitReadLock();
			}
		}

		public DataObject GetStoredData(ICadDocument document, DataObjectIdentifier dataObjectId)
		{
			_dataLock.EnterReadLock();
			try
			{
				VerifyAccess(document);
				if (_cachedData.TryGetValue((dataObjectId.Id, dataObjectId.Scope), out var data))
				{
					return new DataObject(dataObjectId, data);
				}

				return null;
			}
			finally
			{
				_dataLock.ExitReadLock();
			}
		}

		/// <summary>
		/// The cache is not changed here; it is refreshed from the model in OnTransactionCommit.
		/// </summary>
		public Task StoreDataAsync(ICadDocument document, DataObject dataObject)
		{
			return _cadDispatcher.InvokeAsync(() => StoreData(document, dataObject));
		}

		private void StoreData(ICadDocument document, DataObject dataObject)
		{
			var newModel = GetVerifiedModel(document);
			newModel.RunOperation(SketchUp.EmbeddedData_EditUndoStep_Name, () =>
			{
				var dictionaryName = GetDictionaryName(dataObject.Identifier.Scope);
				// The true argument creates the dictionary if it is missing, and the key is the
				// GUID's string form, which ReadAllData turns back with Guid.Parse; with base name
				// "Eltador3D", scope "Scope1" writes into "Eltador3D*Scope1".
				newModel.AttributeDictionary(dictionaryName, true)[dataObject.Identifier.Id.ToString()] = dataObject.Data;
			});
		}

		public Task DeleteDataAsync(ICadDocument document, DataObjectIdentifier dataObjectId)
		{
			return _cadDispatcher.InvokeAsync(() => DeleteData(document, dataObjectId));
		}

		private void DeleteData(ICadDocument document, DataObjectIdentifier dataObjectId)
		{
			var newModel = GetVerifiedModel(document);
			newModel.RunOperation(SketchUp.EmbeddedData_EditUndoStep_Name, () =>
			{
				var dictionaryName = GetDictionaryName(dataObjectId.Scope);
				// Throws when no dictionary exists for the scope (false means do not create it) or
				// when DeleteKey yields null, and the exception is raised inside the operation.
				if (newModel.AttributeDictionary(dictionaryName, false)?.DeleteKey(dataObjectId.Id.ToString()) == null)
				{
					throw new ArgumentException("Embedded object doesn't exist.", nameof(dataObjectId));
				}
			});
		}

		public event EventHandler<DataObjectsModifiedEventArgs> DataObjectsModified;

		private IAttributeDictionary[] GetAllAttributeDictionaries(IModel model)
		{
			// Matches "Name" and "Name*scope" but not names that merely start with Name, e.g.
			// "Eltador3DX".
			return model.AttributeDictionaries?.Where(dictionary =>
					dictionary.Name == _dictionaryName
					|| dictionary.Name.StartsWith($"{_dictionaryName}{ScopeSeparator}"))
				.ToArray() ?? Array.Empty<IAttributeDictionary>();
		}

		private Dictionary<(Guid, string), string> ReadAllData(IAttributeDictionary[] attributeDictionaries)
		{
			var data = new Dictionary<(Guid, string), string>();
			foreach (var attributeDictionary in attributeDictionaries)
			{
				var scope = GetScope(attributeDictionary);
				foreach (var key in attributeDictionary.GetKeys())
				{
					// Each key must parse as a GUID, and Add throws if the same (GUID, scope) pair
					// comes up twice.
					data.Add((Guid.Parse(key), scope), attributeDictionary[key]);
				}
			}

			return data;
		}

		private void ObserveAttributeDictionaries(IAttributeDictionary[] attributeDictionaries)
		{
			foreach (var attributeDictionary in attributeDictionaries)
			{
				if (!_observedDictionaries.Contains(attributeDictionary))
				{
					attributeDictionary.AddObserver(this);
					_observedDictionaries.Add(attributeDictionary);
				}
			}
		}

		private string GetScope(IAttributeDictionary dictionary)
		{
			// For "Eltador3D*Scope1" with name "Eltador3D" (10 chars) the substring starts at
			// 11, giving "Scope1".
			return dictionary.Name == _dictionaryName
				? string.Empty
				: dictionary.Name.Substring(_dictionaryName.Length + 1);
		}

		private string GetDictionaryName(string scope)
		{
			// The empty scope maps to the base dictionary, the inverse of GetScope.
			if (scope == string.Empty)
			{
				return _dictionaryName;
			}

			return $"{_dictionaryName}{ScopeSeparator}{scope}";
		}

		#region Implementation of IModelObserver

		public void OnActivePathChanged(IModel model)
		{
		}

		public void OnPreSaveModel(IModel model)
		{
		}

		public void OnPostSaveModel(IModel model)
		{
		}

		public void OnTransactionAbort(IModel model)
		{
			// An aborted transaction discards its changes, so the flag is cleared without reading
			// the data again.
			_isAttributeModified = false;
		}

		public void OnTransactionCommit(IModel model)
		{
			var attributeDictionaries = GetAllAttributeDictionaries(model);
			// A dictionary that is not yet observed was created since the last read; its changes
			// raised no entity callbacks, so it alone forces a new read.
			var isNewAttributeDictionary = attributeDictionaries.Any(dictionary => !_observedDictionaries.Contains(dictionary));
			// Nothing relevant changed, so the cache stays as it is.
			if (!isNewAttributeDictionary && !_isAttributeModified)
			{
				return;
			}

			_isAttributeModified = false;

			var data = ReadAllData(attributeDictionaries);
			ObserveAttributeDictionaries(attributeDictionaries);
			UpdateAllData(data);
			if (isNewAttributeDictionary)
			{
				MoveModelObserverToTheEnd(model);
			}
		}

		private void MoveModelObserverToTheEnd(IModel model)
		{
			model.RemoveObserver(this);
			model.AddObserver(this);
		}

		public void OnTransactionEmpty(IModel model)
		{
		}

		public void OnTransactionRedo(IModel model)
		{
			// Undo and redo can change dictionaries just as a commit does, so both reuse the same
			// check and read.
			OnTransactionCommit(model);
		}

		public void OnTransactionStart(IModel model)
		{
		}

		public void OnTransactionUndo(IModel model)
		{
			OnTransactionCommit(model);
		}

		#endregion

		#region Implementation of IEntityObserver

		public void OnChangeEntity(IEntity entity)
		{
			_isAttributeModified = true;
		}

		public void OnEraseEntity(IEntity entity)
		{
			_isAttributeModified = true;
		}

		#endregion

		private static bool HasChanges(DataObjectsModifiedEventArgs e)
		{
			return e.Added.Any() || e.Modified.Any() || e.Removed.Any();
		}

		private void VerifyAccess(ICadDocument document)
		{
			GetVerifiedModel(document);
		}

		private IModel GetVerifiedModel(ICadDocument document)
		{
			var newDocument = (SketchupDocument) document;
			newDocument.VerifyAccess();
			// Compared by reference with the document whose data is cached; the cast above throws
			// for a document that is not a SketchupDocument.
			if (document != _currentDocument)
			{
				throw new DocumentInaccessibleException(document);
			}

			return newDocument.Model;
		}
	}
}
