/*
 * Store contract: materials are found by object id, loaded asynchronously from a path, or saved,
 * with a Changed event for subscribers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MaterialConversion
{
    public interface IDataStore
    {
		event EventHandler Changed;

		System.Collections.Generic.IReadOnlyCollection<DataItem> ListItems();
		Material Find(ObjectId objectId);
		Task<Material> LoadAsync(string path);
		void Save(Material material);
    }
}
