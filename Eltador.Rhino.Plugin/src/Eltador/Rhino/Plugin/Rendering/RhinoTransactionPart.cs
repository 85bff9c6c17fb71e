using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.Rhino.Plugin.Rendering
{
	/// <summary>
	/// The changes of one kind of document element collected while a transaction is open, folded per id:
	/// add then delete leaves nothing, delete then add (undelete, or Rhino replacing an object) is a
	/// modification, and a modification of an added element stays an addition.
	/// </summary>
	public class RhinoTransactionPart<T> where T : class
	{
		private enum ChangeKind { Added, Modified, Deleted }

		private readonly Dictionary<Guid, (ChangeKind Kind, T Element)> _changes = new();

		public bool HasChanges => _changes.Count > 0;

		/// <summary>Ids whose old version leaves the world: deleted and modified ones.</summary>
		public IEnumerable<Guid> RemovedElementIds => _changes.Where(x => x.Value.Kind != ChangeKind.Added).Select(x => x.Key);

		/// <summary>Elements whose current version enters the world: added and modified ones.</summary>
		public IEnumerable<T> NewElements => _changes.Values.Where(x => x.Kind != ChangeKind.Deleted).Select(x => x.Element);

		public IEnumerable<T> ModifiedElements => _changes.Values.Where(x => x.Kind == ChangeKind.Modified).Select(x => x.Element);

		public void Add(Guid id, T element, ILogger logger)
		{
			var kind = _changes.TryGetValue(id, out var old) && old.Kind == ChangeKind.Deleted ? ChangeKind.Modified : ChangeKind.Added;
			logger?.LogDebug($"{typeof(T).Name} {id} {kind}");
			_changes[id] = (kind, element);
		}

		public void Modify(Guid id, T element, ILogger logger)
		{
			var kind = _changes.TryGetValue(id, out var old) && old.Kind == ChangeKind.Added ? ChangeKind.Added : ChangeKind.Modified;
			logger?.LogDebug($"{typeof(T).Name} {id} {kind}");
			_changes[id] = (kind, element);
		}

		public void Delete(Guid id, ILogger logger)
		{
			logger?.LogDebug($"{typeof(T).Name} {id} Deleted");
			if (_changes.TryGetValue(id, out var old) && old.Kind == ChangeKind.Added)
			{
				_changes.Remove(id);
				return;
			}

			_changes[id] = (ChangeKind.Deleted, null);
		}

		public bool IsDeleted(Guid id) => _changes.TryGetValue(id, out var change) && change.Kind == ChangeKind.Deleted;

		public bool TryGetModified<TElement>(Guid id, out TElement element) where TElement : class, T
		{
			element = _changes.TryGetValue(id, out var change) && change.Kind == ChangeKind.Modified ? change.Element as TElement : null;
			return element != null;
		}
	}
}
