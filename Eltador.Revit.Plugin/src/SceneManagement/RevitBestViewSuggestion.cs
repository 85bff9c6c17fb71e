using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Eltador.Revit.Plugin.ExtensionMethods;
using Eltador.Revit.Plugin.Revit;

namespace Eltador.Revit.Plugin.SceneManagement;

/// <summary>
/// Finds the best 3D view among the open documents, preferring the current view and the active document
/// over other open documents in Revit
/// </summary>
public class RevitBestViewSuggestion
{
	private readonly UIApplication _app;
	private Document? _document;
	private View3D? _view;

	public event EventHandler? ViewChanged;
	public View3D? View
	{
		get => _view;
		// The document is remembered even when the view later becomes invalid, so FindBestView can
		// still search it; ViewChanged fires only if the view actually changed.
		set
		{
			_document = value?.Document;
			if (value.OverwriteIn(ref _view))
			{
				ViewChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}
	public RevitBestViewSuggestion(UIApplication app)
	{
		_app = app;
		app.ViewActivated += OnViewActivated;
		app.Application.DocumentChanged += OnDocumentChanged;
		app.Application.DocumentClosed += OnDocumentClosed;
		// After a worksharing sync or reload the held view may no longer be valid, so a new one is
		// searched.
		app.Application.DocumentSynchronizedWithCentral += delegate
		{
			OnDocumentWorksharingSync();
		};
		RevitMultiVersion.SubscribeDocumentReloadedLatest(app.Application, delegate
		{
			OnDocumentWorksharingSync();
		});
		View = FindBestView();
	}

	private void OnDocumentClosed(object? sender, DocumentClosedEventArgs e)
	{
		if (e.Status != RevitAPIEventStatus.Succeeded)
		{
			return;
		}

		// Only a view that became invalid through the close is replaced.
		if (_view != null && !_view.IsValidObject)
		{
			View = FindBestView();
		}
	}

	private void OnDocumentChanged(object? sender, DocumentChangedEventArgs e)
	{
		if (_view == null || !_view.IsValidObject)
		{
			View = FindBestView();
		}
	}

	private void OnDocumentWorksharingSync()
	{
		if (_view == null || !_view.IsValidObject)
		{
			View = FindBestView();
		}
	}

	private void OnViewActivated(object? sender, ViewActivatedEventArgs viewActivatedEventArgs)
	{
		if (viewActivatedEventArgs.Status != RevitAPIEventStatus.Succeeded)
		{
			return;
		}

		var document = viewActivatedEventArgs.Document;
		var currentView = viewActivatedEventArgs.CurrentActiveView;

		if (document == null || currentView == null || !document.IsValidObject || !currentView.IsValidObject)
		{
			return;
		}

		// Views that do not pass IsValidEltadorView fall back to the best-view search instead of
		// clearing the view.
		if (currentView.IsValidEltadorView())
		{
			View = (View3D)currentView;
		}
		else
		{
			View = FindBestView();
		}
	}

	/// <summary>
	/// Order of preference: current view in the active document, active non-family document,
	/// current valid view, the last view's document, other non-family documents, then family
	/// documents; null if none has a 3D view.
	/// </summary>
	private View3D? FindBestView()
	{
		var activeDocument = _app.ActiveUIDocument?.Document;

		// If the current view belongs to the active document, keep it
		if (_view != null && _view.IsValidObject && _view.Document.Equals(activeDocument))
		{
			return _view;
		}

		// If a valid active document that isn't a family document is available, find its best view
		if (activeDocument is { IsFamilyDocument: false })
		{
			var view = FindBestViewInDocument(activeDocument);

			if (view != null)
			{
				return view;
			}
		}

		// Otherwise keep the current view as long as it is still valid
		if (_view != null && _view.IsValidObject)
		{
			return _view;
		}

		// Otherwise search the document of the last view if it is still valid
		if (_document is { IsValidObject: true })
		{
			var view = FindBestViewInDocument(_document);

			if (view != null)
			{
				return view;
			}
		}

		// If no valid active document or settings are available, search other open non-family documents
		foreach (Document document in _app.Application.Documents)
		{
			if (!document.IsFamilyDocument && !document.IsLinked)
			{
				var view = FindBestViewInDocument(document);

				if (view != null)
				{
					return view;
				}
			}
		}

		// If no non-family documents are available, search other open family documents
		foreach (Document document in _app.Application.Documents)
		{
			if (document.IsFamilyDocument && !document.IsLinked)
			{
				var view = FindBestViewInDocument(document);

				if (view != null)
				{
					return view;
				}
			}
		}

		return null;
	}

	private View3D? FindBestViewInDocument(Document document)
	{
		View3D[] views = document.GetAll3DViews();
		// Prefers the view named "{3D}", otherwise the first 3D view, or null when the document
		// has none.
		return views.FirstOrDefault(x => x.Name == "{3D}") ?? views.FirstOrDefault();
	}
}
