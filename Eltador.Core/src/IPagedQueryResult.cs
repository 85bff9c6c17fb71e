using System.Threading;
using System.Threading.Tasks;

namespace Eltador
{
	/// <summary>
	/// A common abstraction for query results that support paging.
	/// </summary>
	/// <typeparam name="TResult">The type of the retrieved data.</typeparam>
	public interface IPagedQueryResult<TResult>
	{
		/// <summary>
		/// The total count of results for this query.
		/// </summary>
		int Count { get; }

		/// <summary>
		/// Retrieve all data that this query result represents asynchronously.
		/// </summary>
		Task<TResult[]> GetAllDataAsync(CancellationToken cancellationToken = default);

		/// <summary>
		/// Retrieve the data within this query at the specified index asynchronously.
		/// </summary>
		Task<TResult> GetDataAsync(int index, CancellationToken cancellationToken = default);
	}
}
