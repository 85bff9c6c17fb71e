namespace Eltador
{
	/// <summary>
	/// The "request part" of the IInteractionService interface. An implementation allows an object that possesses it to make calls directly to the actual IInteractionService, without having to pass itself as the invoker parameter.
	/// </summary>
	public interface IInteractionProvider
	{
		/// <summary>
		/// Set the proxy object the provider should use for all interaction requests.
		/// </summary>
		/// <param name="interactionProvider">The proxy implementing the same interface to be used. Same type as provider itself.</param>
		void SetProxy(IInteractionProvider interactionProvider);

		/// <summary>
		/// Displays an acknowledgment dialog instructing the user in generic text.
		/// </summary>
		void RequestAcknowledgment(string title, string message, DialogSeverity dialogSeverity = DialogSeverity.None);

		/// <summary>
		/// Displays a modal yes/no dialog asking the user a generic query.
		/// </summary>
		/// <returns>Whether "Ok" or "Yes" was clicked.</returns>
		bool RequestYesNo(string title, string message, DialogSeverity dialogSeverity = DialogSeverity.Question);

		/// <summary>
		/// Displays a modal ok/cancel dialog asking the user a generic query.
		/// </summary>
		/// <returns>Whether "Ok" or "Yes" was clicked.</returns>
		bool RequestOkCancel(string title, string message, DialogSeverity dialogSeverity = DialogSeverity.Question);

		/// <summary>
		/// Displays a modal file selection dialog for an existing file or folder.
		/// </summary>
		/// <param name="filter">filter for the displayed file extensions</param>
		/// <param name="initialDirectory">the directory in which the dialog should show the first time that it is opened</param>
		/// <param name="initialFile">the file which should be selected by default the first time that the dialog is opened</param>
		/// <returns>path of the file or folder requested</returns>
		string RequestFileReadPath(string filter, string initialDirectory = "", string initialFile = "");

		/// <summary>
		/// Displays a modal file selection dialog for an existing file or folder, allowing for more specific settings to be passed to the dialog.
		/// </summary>
		/// <param name="request">A composite request object containing all possible request parameters.</param>
		/// <returns>path of the file or folder requested</returns>
		string RequestFileReadPath(PathRequest request);

		/// <summary>
		/// Displays a modal file selection dialog for a file not yet existing.
		/// </summary>
		/// <param name="filter">filter for the displayed file extensions</param>
		/// <param name="title">the title of the request</param>
		/// <param name="defaultName">the default name of the path to be created</param>
		/// <param name="initialDirectory">the directory in which the dialog should show the first time that it is opened</param>
		/// <param name="filterIndex">index of the entry in the filter to use initially</param>
		/// <returns>Path of the file or folder requested</returns>
		string RequestFileWritePath(string filter, string title, string defaultName, string initialDirectory = "", int filterIndex = 1);

		/// <summary>
		/// Displays a modal file selection dialog for a file not yet existing, allowing for more specific settings to be passed to the dialog.
		/// </summary>
		/// <param name="request">A composite request object containing all possible request parameters.</param>
		/// <returns>path of the file or folder requested</returns>
		string RequestFileWritePath(PathRequest request);

		/// <summary>
		/// Displays a modal file selection dialog for a folder.
		/// </summary>
		/// <param name="request">A composite request object containing all possible request parameters.</param>
		/// <returns>The selected path</returns>
		string RequestFolderReadPath(PathRequest request);

		/// <summary>
		/// Show a task with an arbitrary number of generic actions, each defined via a string and a corresponding action.
		/// </summary>
		/// <param name="title">The title of the task window.</param>
		/// <param name="message">The message, i.e. the main content of the task.</param>
		/// <param name="customActions">A set of strings mapped to actions, representing choices for the user. First element in set is mapped to the default action.</param>
		void ShowTaskWithCustomLinks(string title, string message, params System.Tuple<string, System.Action>[] customActions);

		/// <summary>
		/// Show a task with an arbitrary number of generic actions, each defined via a string and a corresponding action, icon and a colored "background".
		/// </summary>
		/// <param name="title">The title of the task window.</param>
		/// <param name="message">The message, i.e. the main content of the task.</param>
		/// <param name="customActions">A set of icons, strings and actions, representing choices for the user.</param>
		/// <param name="defaultAction">The index of the default action to be executed.</param>
		/// <param name="details">Additional details, i.e. small content which must not be acknowledged by the user.</param>
		void ShowTaskWithCustomLinks(string title, string message, System.Tuple<string, string, System.Action>[] customActions, int? defaultAction, string details);

		/// <summary>
		/// Shows a dialog with progress bar for a given task and action which blocks application termination till the underlying task is finished.
		/// </summary>
		/// <remarks>Do not use until OpenTKs "Application doesn't respond to system signal to quit properly" bug is resolved.</remarks>
		/// <param name="progressInfo">The ProgressInfo object to use with the dialog.</param>
		void ShowProgress(Gui.IProgressInfo progressInfo);
	}
}
