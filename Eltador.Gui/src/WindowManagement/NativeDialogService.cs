/*
 * Shows modal dialogs (message boxes, open and save file dialogs, a folder picker and task dialogs
 * with command links), each owned by the window that WindowService reports for the requesting
 * interaction provider, and passes progress display on to a factory. Every dialog runs inside the
 * disposable scope from WindowService.AllowModalDialog, so that scope is disposed when the dialog
 * returns, even if it throws. The file and task dialog methods call themselves again through the
 * dispatcher when reached off its thread, and the caller blocks until the result comes back. Unity
 * injects the dependencies through the [Dependency] properties, so they are null until the
 * container has built the object.
 */
namespace Eltador.Gui.WindowManagement
{
	using Eltador.Gui.Progress;
	using Microsoft.WindowsAPICodePack.Dialogs;
	using System;
	using System.Windows.Forms;
	using Microsoft.WindowsAPICodePack.Shell;
	using TaskDialog = Microsoft.WindowsAPICodePack.Dialogs.TaskDialog;
	using TaskDialogStartupLocation = Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStartupLocation;
	using Unity;

	/// <summary>
	///     Allows modal interactions with users.
	/// </summary>
	public class NativeDialogService : IInteractionService
	{
		/// <summary>
		/// Used to test thread access and to marshal the file and task dialog calls through Invoke.
		/// </summary>
		[Dependency]
		public IEltadorUiDispatcher EltadorDispatcher { get; set; }

		[Dependency]
		public IWindowService WindowService { get; set; }
		
		[Dependency]
		public IRendererProgressWindowFactory RendererProgressWindowFactory { get; set; }

		/// <summary>
		/// Adapts the window record's handle to IWin32Window so WinForms dialogs can take it as
		/// their owner; the handle is read once, in the constructor.
		/// </summary>
		private class WinFormsWindowRecord : IWin32Window
		{
			public WinFormsWindowRecord(IWindowRecord wr)
			{
				Handle = wr.Handle;
			}

			public IntPtr Handle { get; }
		}

		/// <summary>
		/// A new adapter is built on every call, so the owner is looked up again for each dialog.
		/// </summary>
		private IWin32Window GetInvokerWindow(IInteractionProvider invoker) => new WinFormsWindowRecord(WindowService.GetInvokerWindow(invoker));

		public virtual bool RequestYesNo(IInteractionProvider invoker, string title, string message, DialogSeverity dialogSeverity)
		{
			using (WindowService.AllowModalDialog())
			{
				// Any result other than Yes yields false.
				return MessageBox.Show(GetInvokerWindow(invoker), message, title, MessageBoxButtons.YesNo, GetMessageBoxIcon(dialogSeverity)) == DialogResult.Yes;			}
		}

		public virtual bool RequestOkCancel(IInteractionProvider invoker, string title, string message, DialogSeverity dialogSeverity)
		{
			using (WindowService.AllowModalDialog())
			{
				// Cancel, or any other result than OK, yields false.
				return MessageBox.Show(GetInvokerWindow(invoker), message, title, MessageBoxButtons.OKCancel, GetMessageBoxIcon(dialogSeverity)) == DialogResult.OK;
			}
		}

		public virtual void RequestAcknowledgment(IInteractionProvider invoker, string title, string message, DialogSeverity dialogSeverity)
		{
			using (WindowService.AllowModalDialog())
			{
				MessageBox.Show(GetInvokerWindow(invoker), message, title, MessageBoxButtons.OK, GetMessageBoxIcon(dialogSeverity));
			}
		}

		public virtual string RequestFileReadPath(IInteractionProvider invoker, PathRequest request)
		{
			// Like the task dialog, a file dialog runs on the dispatcher thread: a host's request arrives on the
			// remote-call thread and waits there for the dialog's result.
			if (!EltadorDispatcher.CheckAccess())
			{
				return EltadorDispatcher.Invoke(() => RequestFileReadPath(invoker, request));
			}

			using (WindowService.AllowModalDialog())
			{
				using (OpenFileDialog dialog = new OpenFileDialog { Filter = request.FileTypes, FilterIndex = request.DefaultFileType, Multiselect = false, InitialDirectory = request.Directory, FileName = request.FileName, Title = request.Title })
				{
					DialogResult dialogResult = dialog.ShowDialog(GetInvokerWindow(invoker));

					// On cancel this returns an empty string, whereas RequestFileWritePath and
					// RequestFolderReadPath return null, so callers of this method test for empty
					// rather than null.
					string fileName = "";

					if (dialogResult == DialogResult.OK)
					{
						fileName = dialog.FileName;
					}

					return fileName;
				}
			}
		}

		/// <summary>
		/// Wraps the loose arguments in a PathRequest, passing null first and 1 last, and delegates
		/// to the request-based overload, which does the dispatcher hop.
		/// </summary>
		public string RequestFileReadPath(IInteractionProvider invoker, string filter, string initialDirectory = "", string initialFile = "")
			=> RequestFileReadPath(invoker, new PathRequest(null, initialDirectory, initialFile, filter, 1));

		public virtual string RequestFileWritePath(IInteractionProvider invoker,
		                                           string filter,
		                                           string title,
		                                           string defaultName,
		                                           string initialDirectory = "",
		                                           int filterIndex = 1)
		{
			// Off the dispatcher thread, the call is re-entered there with the same arguments and
			// its result is returned to the waiting caller.
			if (!EltadorDispatcher.CheckAccess())
			{
				return EltadorDispatcher.Invoke(() => RequestFileWritePath(invoker, filter, title, defaultName, initialDirectory, filterIndex));
			}

			using (WindowService.AllowModalDialog())
			{
				using (SaveFileDialog saveFileDialog = new SaveFileDialog
				{
					Filter = filter,
					FilterIndex = filterIndex,
					Title = title,
					FileName = defaultName,
					InitialDirectory = initialDirectory
				})
				{
					if (saveFileDialog.ShowDialog(GetInvokerWindow(invoker)) == DialogResult.OK)
					{
						return saveFileDialog.FileName;
					}
				}

				// Reached on any result other than OK, so a cancelled save yields null.
				return null;
			}
		}

		/// <summary>
		/// Maps the request's fields onto the positional parameters, with DefaultFileType becoming
		/// the one-based filter index.
		/// </summary>
		public string RequestFileWritePath(IInteractionProvider invoker, PathRequest request) => RequestFileWritePath(invoker, request.FileTypes, request.Title, request.FileName, request.Directory, request.DefaultFileType);

		/// <summary>
		/// Widens each pair to a triple with a null middle element, which becomes the command
		/// link's second text, and shows the links with no standard buttons, the default severity,
		/// no default link and no details.
		/// </summary>
		public virtual void ShowTaskWithCustomLinks(IInteractionProvider invoker,
		                                            string title,
		                                            string message,
		                                            params Tuple<string, Action>[] customActions)
			=> ShowTaskDialog(invoker, title, message, TaskDialogStandardButtons.None, default(DialogSeverity), Array.ConvertAll(customActions, x => new Tuple<string, string, Action>(x.Item1, null, x.Item2)), null, null);

		public void ShowTaskWithCustomLinks(IInteractionProvider invoker,
		                                    string title,
		                                    string message,
		                                    Tuple<string, string, Action>[] customActions,
		                                    int? defaultAction,
		                                    string details)
		{
			ShowTaskDialog(invoker, title, message, TaskDialogStandardButtons.None, default(DialogSeverity), customActions, defaultAction, details);
		}

		/// <summary>
		/// This method does not check dispatcher access itself, unlike the file dialogs, so it
		/// shows the picker on whatever thread calls it.
		/// </summary>
		public string RequestFolderReadPath(IInteractionProvider invoker, PathRequest request)
		{
			using (WindowService.AllowModalDialog())
			{
				using (CommonOpenFileDialog dialog = new CommonOpenFileDialog
				{
					EnsurePathExists = true,
					EnsureFileExists = true,
					AllowNonFileSystemItems = false,
					IsFolderPicker = true,
					InitialDirectory = request.Directory,
					Title = request.Title
				})
				{
					// A cancelled picker yields null.
					return dialog.ShowDialog(GetInvokerWindow(invoker).Handle) == CommonFileDialogResult.Ok ? dialog.FileName : null;
				}
			}
		}

		/// <summary>
		/// Builds one command link per custom action, shows the dialog modally and returns its
		/// result; when a link was clicked, that link's action runs after the dialog is disposed
		/// and the modal scope has ended.
		/// </summary>
		protected TaskDialogResult ShowTaskDialog(IInteractionProvider invoker,
		                                          string title,
		                                          string message,
		                                          TaskDialogStandardButtons buttons,
		                                          DialogSeverity dialogSeverity,
		                                          Tuple<string, string, Action>[] customActions,
		                                          int? defaultAction,
		                                          string details)
		{
			if (!EltadorDispatcher.CheckAccess())
			{
				// This function needs to run on the dispatcher thread. Dispach and return.
				return EltadorDispatcher.Invoke(() => ShowTaskDialog(invoker, title, message, buttons, dialogSeverity, customActions, defaultAction, details));
			}

			// Set only by a link's click handler; it is read after the using blocks, so the chosen
			// action never runs while the dialog is still open.
			Action clickedAction = null;
			TaskDialogResult result = TaskDialogResult.Cancel;

			using (WindowService.AllowModalDialog())
			using (new EnableCommonControls6InScope())
			{
				using (TaskDialog dialog = new TaskDialog { Caption = title, Text = message, StandardButtons = buttons, Cancelable = true, OwnerWindowHandle = GetInvokerWindow(invoker).Handle, StartupLocation = TaskDialogStartupLocation.CenterOwner, Icon = GetTaskDialogIcon(dialogSeverity) })
				{
					if (null != customActions)
					{
						for (int i = 0; i < customActions.Length; ++i)
						{
							Tuple<string, string, Action> customAction = customActions[i];

							// Link names are built from the index, for example button_0 and
							// button_1, so they are unique within one dialog.
							TaskDialogCommandLink link = new TaskDialogCommandLink(string.Format("button_{0}", i), customAction.Item1, customAction.Item2);
							// The closure captures the tuple declared inside the loop, so each
							// link records its own action before closing the dialog with
							// CustomButtonClicked.
							link.Click += (sender, args) =>
							{
								clickedAction = customAction.Item3;
								dialog.Close(TaskDialogResult.CustomButtonClicked);
							};

							// Compares an int with an int?, so a null defaultAction leaves every
							// link non-default, and a value of 2 marks the third link.
							link.Default = (i == defaultAction);

							dialog.Controls.Add(link);
						}
					}

					if (null != details)
					{
						dialog.DetailsExpandedText = details;
					}

					result = dialog.Show();
				}
			}

			// Only the link handler closes with CustomButtonClicked, so in that case clickedAction
			// holds the chosen link's action.
			if (result == TaskDialogResult.CustomButtonClicked)
			{
				clickedAction();
			}

			return result;
		}

		public void ShowProgress(IProgressInfo progressInfo)
		{
			// Runs on the caller's thread with no dispatcher check, and the factory receives
			// BlockCad before ShowProgress for the same info.
			RendererProgressWindowFactory.BlockCad(progressInfo);
			RendererProgressWindowFactory.ShowProgress(progressInfo);
		}

		private static TaskDialogStandardIcon GetTaskDialogIcon(DialogSeverity dialogSeverity)
		{
			// Only Informational and Warning get an icon here; Question and any other severity
			// show none, unlike the message box mapping below.
			switch (dialogSeverity) 
			{
				case DialogSeverity.Informational:
					return TaskDialogStandardIcon.Information;
				case DialogSeverity.Warning:
					return TaskDialogStandardIcon.Warning;
				default:
					return TaskDialogStandardIcon.None;
			}
		}

		private static MessageBoxIcon GetMessageBoxIcon(DialogSeverity dialogSeverity)
		{
			// Asterisk and Exclamation are the WinForms names for the information and warning
			// icons; any severity not listed gets no icon.
			switch (dialogSeverity)
			{
				case DialogSeverity.Informational:
					return MessageBoxIcon.Asterisk;
				case DialogSeverity.Question:
					return MessageBoxIcon.Question;
				case DialogSeverity.Warning:
					return MessageBoxIcon.Exclamation;
				default:
					return MessageBoxIcon.None;
			}
		}
	}
}
