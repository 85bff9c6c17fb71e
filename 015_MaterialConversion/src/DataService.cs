/*
 * Every method returns an already completed task without doing any work: GetItemsAsync gives an
 * empty array, and SaveAsync and DeleteAsync finish at once.
 */
using System.Threading.Tasks;

namespace MaterialConversion
{
	public class DataService : ViewRegistry
	{
		public Task<ExportOptions2[]> GetItemsAsync(DocumentId documentId)
		{
			return Task.FromResult(new ExportOptions2[0]);
		}

		public Task SaveAsync(RecordModel model, string name)
		{
			return Task.FromResult(0);
		}

		public Task<Record> FindAsync(string key)
		{
			// Callers must handle a null result, because no lookup by key is performed.
			return Task.FromResult<Record>(null);
		}

		public Task DeleteAsync(DocumentId documentId)
		{
			return Task.FromResult(0);
		}

		public event ChangeHandler2<LoadedArgs> Loaded;

		public event ChangeHandler2<SavedArgs> Saved;

		public event ChangeHandler2<FailedArgs> Failed;

		public event ChangeHandler Refreshed;
	}
}
