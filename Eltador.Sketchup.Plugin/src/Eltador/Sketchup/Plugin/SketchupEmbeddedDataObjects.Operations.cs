using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;

namespace Eltador.Sketchup.Plugin
{
	/// <summary>
	/// The other half of SketchupEmbeddedDataObjects: the operations the renderer sends, and the refresh
	/// of the cache that reports what was added, modified and removed.
	/// </summary>
	public partial class SketchupEmbeddedDataObjects
	{
		/// <summary>
		/// Each set and delete is its own undo step; a reset deletes every object of this collection in one.
		/// </summary>
		public Task ExecuteOperationsAsync(ICadDocument document, CadEmbeddedDataOperation[] operations)
		{
			return _cadDispatcher.InvokeAsync(() =>
			{
				foreach (var operation in operations)
				{
					switch (operation)
					{
						case SetEmbeddedDataOperation set:
							StoreData(document, set.DataObject);
							break;
						case DeleteEmbeddedDataOperation delete:
							DeleteData(document, delete.Identifier);
							break;
						case ResetEmbeddedDataOperation:
							var model = GetVerifiedModel(document);
							model.RunOperation(Localization.SketchUp.EmbeddedData_EditUndoStep_Name, () =>
							{
								foreach (var dictionary in GetAllAttributeDictionaries(model))
								{
									foreach (var key in dictionary.GetKeys())
									{
										dictionary.DeleteKey(key);
									}
								}
							});
							break;
						default:
							throw new ArgumentOutOfRangeException(nameof(operations), operation, null);
					}
				}
			});
		}

		/// <summary>
		/// Swaps in the data read after a transaction and raises DataObjectsModified with the difference,
		/// when there is one.
		/// </summary>
		private void UpdateAllData(Dictionary<(Guid, string), string> data)
		{
			ICadDocument document;
			Dictionary<(Guid, string), string> oldData;
			_dataLock.EnterWriteLock();
			try
			{
				document = _currentDocument;
				oldData = _cachedData ?? new Dictionary<(Guid, string), string>();
				_cachedData = data;
			}
			finally
			{
				_dataLock.ExitWriteLock();
			}

			static DataObject ToDataObject(KeyValuePair<(Guid, string), string> x) => new(new DataObjectIdentifier(x.Key.Item1, x.Key.Item2), x.Value);
			var e = new DataObjectsModifiedEventArgs(document,
				data.Where(x => !oldData.ContainsKey(x.Key)).Select(ToDataObject).ToArray(),
				data.Where(x => oldData.TryGetValue(x.Key, out var old) && old != x.Value).Select(ToDataObject).ToArray(),
				oldData.Keys.Where(key => !data.ContainsKey(key)).Select(key => new DataObjectIdentifier(key.Item1, key.Item2)).ToArray());
			if (HasChanges(e))
			{
				DataObjectsModified?.Invoke(this, e);
			}
		}
	}
}
