/*
 * Lazily starts an asynchronous thumbnail load the first time Thumbnail is read, and returns an
 * image only after the task completes successfully. The task, its started flag and the lock object
 * ThumbnailSync are shared between the lazy start, cancellation and Clear. When the task ends, its
 * continuation disposes the token source and raises change notifications, so bindings read the
 * finished image. Cancelling or clearing resets the state, so the next read starts a new load.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Eltador.ContentTooling.Common.Gui;

public abstract class ThumbnailItem : ObservableObject
{
	private CancellationTokenSource _loadingTaskCancellationTokenSource;

	private bool _loadingStarted;

	private Task<BitmapSource> _loadingTask;

	protected object ThumbnailSync = new object();

	/// <summary>
	/// Also true before any load starts, because a null task makes the comparison false.
	/// </summary>
	public bool IsLoadingThumbnail => _loadingTask?.IsCompleted != true;

	public bool HasThumbnail => _loadingTask?.Status == TaskStatus.RanToCompletion && _loadingTask.Result != null;

	public BitmapSource Thumbnail
	{
		get
		{
			// With the flag and lock, StartThumbnailLoadingAsync runs at most once until Clear
			// resets _loadingStarted; a task that is faulted, cancelled or still running yields
			// null.
			Task<BitmapSource> thumbnailTask = LazyInitializer.EnsureInitialized(ref _loadingTask, ref _loadingStarted, ref ThumbnailSync, StartThumbnailLoadingAsync);
			if (thumbnailTask.Status != TaskStatus.RanToCompletion)
			{
				return null;
			}
			return thumbnailTask.Result;
		}
		protected set
		{
			// Setting the flag stops a later read from starting a load that would replace the
			// assigned image.
			_loadingStarted = true;
			SetProperty(ref _loadingTask, Task.FromResult(value), "Thumbnail");
		}
	}

	public virtual IEnumerable<BitmapSource> AllThumbnails
	{
		get
		{
			yield return Thumbnail;
		}
	}

	protected abstract Task<BitmapSource> LoadThumbnailAsync(CancellationToken cancellationToken = default(CancellationToken));

	private Task<BitmapSource> StartThumbnailLoadingAsync()
	{
		CancellationTokenSource tokenSource = (_loadingTaskCancellationTokenSource = new CancellationTokenSource());
		Task<BitmapSource> result = LoadThumbnailAsync(tokenSource.Token);
		result.ContinueWith(delegate
		{
			// Clears the field only if it still holds this source, so a newer load's source
			// created after Clear is not dropped.
			Interlocked.CompareExchange(ref _loadingTaskCancellationTokenSource, null, tokenSource);
			tokenSource.Dispose();
			RaisePropertyChanges();
		});
		return result;
	}

	public virtual void CancelThumbnailLoading()
	{
		lock (ThumbnailSync)
		{
			// A completed load is kept; anything else is cancelled and cleared. Exceptions from
			// Cancel, such as on a source the continuation has already disposed, are swallowed.
			if (_loadingTask?.Status != TaskStatus.RanToCompletion)
			{
				SafelyCancelTask();
				Clear();
			}
		}
		void SafelyCancelTask()
		{
			try
			{
				_loadingTaskCancellationTokenSource?.Cancel();
			}
			catch
			{
			}
		}
	}

	protected void Clear()
	{
		lock (ThumbnailSync)
		{
			_loadingTaskCancellationTokenSource = null;
			_loadingStarted = false;
			_loadingTask = null;
		}
	}

	private void RaisePropertyChanges()
	{
		RaisePropertyChanged("Thumbnail");
		RaisePropertyChanged("HasThumbnail");
		RaisePropertyChanged("IsLoadingThumbnail");
	}
}
