/*
 * The constructor sizes a page-task array from the total count and page size. GetDataAsync maps a
 * global index to a page, and under a lock it reuses that page's task or starts a new download.
 * GetAllDataAsync touches the first index of each page so that every page loads in parallel, then
 * flattens the pages in order.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.WebServices;

namespace Eltador;

/// <summary>
/// Serves items by global index and downloads each page once, on first access, again only after a
/// failed or cancelled download. The first page comes from the response passed to the constructor.
/// </summary>
public class PagedQueryResult<TRequest, TResponse, TResult> : IPagedQueryResult<TResult> where TResponse : PaginationResult<TResult>
{
	public delegate Task<TResponse> RequestMethod(TRequest request, PageOptions options, CancellationToken cancellationToken);

	private readonly RequestMethod _requestMethod;

	private readonly TRequest _request;

	private readonly int _pageSize;

	private readonly Task<TResult[]>[] _responses;

	private readonly object _responsesLock = new object();

	public int Count { get; }

	public PagedQueryResult(RequestMethod requestMethod, TRequest request, TResponse firstPageResponse)
	{
		_requestMethod = requestMethod;
		_request = request;
		_pageSize = firstPageResponse.PageSize;
		Count = firstPageResponse.TotalCount;
		// Rounds up so a partial last page gets a slot, for example 45 items at 20 per page gives
		// 2.25, so 3 pages; a total of 0 gives no pages.
		int pageCount = (int)Math.Ceiling(firstPageResponse.TotalCount / (float)firstPageResponse.PageSize);
		_responses = new Task<TResult[]>[pageCount];
		if (pageCount > 0)
		{
			_responses[0] = Task.FromResult(firstPageResponse.Values.ToArray());
		}
	}

	public async Task<TResult> GetDataAsync(int index, CancellationToken cancellationToken = default(CancellationToken))
	{
		// Index 45 with page size 20 falls in page 2, at offset 45 % 20 = 5.
		int pageIndex = index / _pageSize;
		Task<TResult[]> page;
		// The lock makes concurrent callers for the same page share one download task.
		lock (_responsesLock)
		{
			page = _responses[pageIndex];
			if (page == null || page.IsFaulted || page.IsCanceled)
			{
				// The stored task uses the cancellation token of the caller that started it, so
				// every caller awaiting that page sees its cancellation.
				page = (_responses[pageIndex] = DownloadPageAsync(pageIndex, cancellationToken));
			}
		}
		TResult[] pageValues = await page.ConfigureAwait(continueOnCapturedContext: false);
		return pageValues[index % _pageSize];
	}

	public async Task<TResult[]> GetAllDataAsync(CancellationToken cancellationToken = default(CancellationToken))
	{
		// Awaiting every page first means all tasks have completed successfully by the next line,
		// so reading Result there does not block.
		await Task.WhenAll(Enumerable.Range(0, _responses.Length).Select((int i) => GetDataAsync(i * _pageSize, cancellationToken))).ConfigureAwait(continueOnCapturedContext: false);
		// Pages are concatenated in array order, which keeps the global item order.
		return _responses.SelectMany((Task<TResult[]> m) => m.Result).ToArray();
	}

	private async Task<TResult[]> DownloadPageAsync(int pageIndex, CancellationToken cancellationToken)
	{
		return (await _requestMethod(_request, new PageOptions
			{
				Page = pageIndex,
				PageSize = _pageSize
			}, cancellationToken).ConfigureAwait(continueOnCapturedContext: false)).Values.ToArray();
	}
}
