/*
 * Routes edits of a custom object either to a live preview or to a save. Between BeginChange and
 * EndChange, each assignment to EditedObject is previewed, and EndChange then saves the final
 * state. Outside that window, every assignment is saved at once. Rapid preview requests are
 * collapsed into one running task that always finishes on the newest pending object.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Eltador.Cad.CustomObjects;
using Eltador.Gui;
using Eltador.Logging;
using Unity;

namespace Eltador.Proxy.Plugin.CustomObjects
{
	public abstract partial class CustomObjectEditViewModelBase<TCustomObject> : ObservableObject
		where TCustomObject : CustomObject
	{
		private bool _isViewModelEnabled;
		private bool _changeInProgress;
		private TCustomObject _editedObject;
		private bool _canEnterEditTool;
		private Task _currentPreviewTask;
		private TCustomObject _nextPreview;
		private readonly object _previewLock = new object();

		protected CustomObjectEditViewModelBase()
		{
			// CanExecute reads _canEnterEditTool each time it is queried, so the command is
			// enabled only while that flag is set.
			EnterEditToolCommand = new RelayCommand(obj => StartEditTool(), obj => _canEnterEditTool);
		}

		[Dependency]
		public ICadCustomObjects CustomObjects { get; set; }

		[Dependency]
		public IEltadorUiDispatcher UiDispatcher { get; set; }

		[Dependency]
		public ILogger Logger { get; set; }

		public ICommand EnterEditToolCommand { get; }

		public TCustomObject EditedObject
		{
			get => _editedObject;
			set
			{
				_editedObject = value;
				if (_changeInProgress)
				{
					Preview();
				}
				else
				{
					Save();
				}
			}
		}

		public bool IsViewModelEnabled
		{
			get => _isViewModelEnabled;
			set => SetProperty(ref _isViewModelEnabled, value);
		}

		public void BeginChange()
		{
			_changeInProgress = true;
		}

		public void EndChange()
		{
			_changeInProgress = false;
			Save();
		}

		private async Task PreviewAsync()
		{
			try
			{
				TCustomObject currentPreview;
				// The loop sends the newest pending object, then runs again if _nextPreview was
				// replaced during the await. Example: A is sent, then B and C are assigned during
				// the call; C overwrites B, so the second pass sends C and B is never sent.
				do
				{
					currentPreview = _nextPreview;
					await CustomObjects.SetPreviewOfSelectedObjectAsync(currentPreview);
				} while (_nextPreview != null && _nextPreview != currentPreview);
			}
			finally
			{
				// This runs in finally, so a failed preview call still clears the pending object
				// and the task reference. A later preview can then start a new task.
				_nextPreview = null;
				lock (_previewLock)
				{
					_currentPreviewTask = null;
				}
			}
		}
	}
}
