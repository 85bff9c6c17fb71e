using System.Threading.Tasks;
using System.Windows.Input;
using Eltador.Cad.CustomObjects;
using Eltador.Logging;

namespace Eltador.Proxy.Plugin.CustomObjects
{
	public abstract partial class CustomObjectEditViewModelBase<TCustomObject>
	{
		/// <summary>
		/// Takes the selected object without writing it back, so loading a selection never saves.
		/// </summary>
		public virtual void Initialize(TCustomObject customObject, bool canEnterEditTool)
		{
			_editedObject = customObject;
			_canEnterEditTool = canEnterEditTool;
			CommandManager.InvalidateRequerySuggested();
		}

		private void StartEditTool()
		{
			LogFailure(CustomObjects.EnterEditToolAsync());
		}

		/// <summary>
		/// Queues the edited object as the newest preview; a running preview loop picks it up,
		/// otherwise a new loop is started.
		/// </summary>
		private void Preview()
		{
			lock (_previewLock)
			{
				_nextPreview = _editedObject;
				if (_currentPreviewTask == null)
				{
					// Run off this thread, so the loop's final clearing waits for this lock.
					_currentPreviewTask = Task.Run(PreviewAsync);
					LogFailure(_currentPreviewTask);
				}
			}
		}

		private void Save()
		{
			LogFailure(CustomObjects.WriteSelectedObjectAsync(_editedObject));
		}

		private void LogFailure(Task task)
		{
			task.ContinueWith(t => Logger?.LogException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
		}
	}
}
