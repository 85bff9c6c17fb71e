/*
 * Forwards each dialog, file or folder picker and task-link request to the injected interaction
 * service, together with an invoker provider that is passed as the requester. The invoker starts
 * as this instance. SetProxy can swap in another provider, so the service sees that provider as
 * the requester while this object still does the forwarding. ShowProgress is the one call that
 * passes no invoker.
 */
using System;
using Eltador.Gui;

namespace Eltador;

public class InteractionProvider : IInteractionProvider
{
	private readonly IInteractionService _interactionService;

	/// <summary>
	/// Provider handed to the service as the requester; it is never null, because both the
	/// constructor and SetProxy fall back to this.
	/// </summary>
	private IInteractionProvider _invoker;

	public InteractionProvider(IInteractionService interactionService)
	{
		_interactionService = interactionService;
		_invoker = this;
	}

	public void SetProxy(IInteractionProvider interactionProvider)
	{
		// Passing null restores this instance as the requester, so a proxy can be removed without
		// keeping a reference to the original.
		_invoker = interactionProvider ?? this;
	}

	public void RequestAcknowledgment(string title, string message, DialogSeverity dialogSeverity = DialogSeverity.None)
	{
		_interactionService.RequestAcknowledgment(_invoker, title, message, dialogSeverity);
	}

	public bool RequestYesNo(string title, string message, DialogSeverity dialogSeverity = DialogSeverity.Question)
	{
		return _interactionService.RequestYesNo(_invoker, title, message, dialogSeverity);
	}

	public bool RequestOkCancel(string title, string message, DialogSeverity dialogSeverity = DialogSeverity.Question)
	{
		return _interactionService.RequestOkCancel(_invoker, title, message, dialogSeverity);
	}

	public string RequestFileReadPath(string filter, string initialDirectory = "", string initialFile = "")
	{
		return _interactionService.RequestFileReadPath(_invoker, filter, initialDirectory, initialFile);
	}

	public string RequestFileReadPath(PathRequest request)
	{
		return _interactionService.RequestFileReadPath(_invoker, request);
	}

	public string RequestFileWritePath(string filter, string title, string defaultName, string initialDirectory = "", int filterIndex = 1)
	{
		return _interactionService.RequestFileWritePath(_invoker, filter, title, defaultName, initialDirectory, filterIndex);
	}

	public string RequestFileWritePath(PathRequest request)
	{
		return _interactionService.RequestFileWritePath(_invoker, request);
	}

	public string RequestFolderReadPath(PathRequest request)
	{
		return _interactionService.RequestFolderReadPath(_invoker, request);
	}

	public void ShowTaskWithCustomLinks(string title, string message, params Tuple<string, Action>[] customActions)
	{
		_interactionService.ShowTaskWithCustomLinks(_invoker, title, message, customActions);
	}

	public void ShowTaskWithCustomLinks(string title, string message, Tuple<string, string, Action>[] customActions, int? defaultAction, string details)
	{
		_interactionService.ShowTaskWithCustomLinks(_invoker, title, message, customActions, defaultAction, details);
	}

	/// <summary>
	/// Progress display takes no requester, so a proxy set through SetProxy has no effect here.
	/// </summary>
	public void ShowProgress(IProgressInfo progressInfo)
	{
		_interactionService.ShowProgress(progressInfo);
	}
}
