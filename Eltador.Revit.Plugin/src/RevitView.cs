/*
 * Wraps one Revit 3D view for the CAD layer, running every read or edit of the view through the
 * dispatcher. Inside each dispatched call, VerifyAccess checks the owning document's access and
 * that the element still exists before Revit is touched. Export and property edits pass the shared
 * event queue to InvokeAndFlushAsync, while plain reads use InvokeAsync. Name is a cached copy
 * that changes only when RefreshProperties is called.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Views;
using Eltador.Revit.Plugin.Export;
using Eltador.Revit.Plugin.Revit;
using Eltador.Threading;

namespace Eltador.Revit.Plugin;

public class RevitView : ICadView
{
	private readonly SunAndLocationParser _sunAndLocationParser;

	private readonly ICadDispatcher _dispatcher;

	private readonly RevitGeometryParser _geometryParser;

	private readonly ViewEditor _viewEditor;

	private readonly ISynchronizedEventQueue _eventQueue;

	public View3D View3D { get; }

	public ICadDocument Document { get; }

	/// <summary>
	/// Goes stale after a rename until RefreshProperties runs; RevitViews compares values before
	/// and after that call to detect name changes.
	/// </summary>
	public string? Name { get; private set; }

	public RevitView(ICadDocument document, View3D view3D, SunAndLocationParser sunAndLocationParser, ICadDispatcher dispatcher, RevitGeometryParser geometryParser, ViewEditor viewEditor, ISynchronizedEventQueue eventQueue)
	{
		_sunAndLocationParser = sunAndLocationParser;
		_dispatcher = dispatcher;
		_geometryParser = geometryParser;
		_viewEditor = viewEditor;
		_eventQueue = eventQueue;
		Document = document;
		View3D = view3D;
		Name = View3D.Name;
	}

	public async Task<SunPosition> GetSunPositionAsync()
	{
		return await _dispatcher.InvokeAsync(delegate
		{
			VerifyAccess();
			return _sunAndLocationParser.Parse(View3D.SunAndShadowSettings);
		});
	}

	public async Task<Camera> GetCameraAsync()
	{
		return await _dispatcher.InvokeAsync(delegate
		{
			VerifyAccess();
			return RevitCameraUtils.CalculateCamera(new ViewData
			{
				View3D = View3D
			});
		});
	}

	public Task<SectionPlane> GetSectionPlaneAsync()
	{
		// Section planes are not read from Revit views, so callers receive a completed task
		// holding null.
		return Task.FromResult<SectionPlane>(null);
	}

	public async Task<ExportedWorld> ExportWorldAsync(IExportProgress exportProgress)
	{
		return await _dispatcher.InvokeAndFlushAsync(_eventQueue, delegate
		{
			VerifyAccess();
			ExportCache exportCache = new ExportCache
			{
				Decals = new DecalCache()
			};
			// Progress from the export is routed through the event queue, with the caller's
			// progress object wrapped in an already completed task.
			SynchronizedExportProgress exportProgress2 = new SynchronizedExportProgress(Task.FromResult<IExportProgress>(exportProgress), _eventQueue);
			// No cancellation is offered, so the export runs to completion once started.
			_geometryParser.Export(View3D, exportCache, exportProgress2, CancellationToken.None);
			return exportCache.ToExportedWorld();
		});
	}

	public void RefreshProperties()
	{
		Name = View3D.Name;
	}

	public Task<ViewProperty[]> GetLockedPropertiesAsync()
	{
		return _dispatcher.InvokeAsync(delegate
		{
			VerifyAccess();
			return _viewEditor.GetLockedProperties(View3D);
		});
	}

	public async Task<(ViewProperty, ViewPropertySetResult)[]> SetAsync(ViewProperties viewProperties)
	{
		return await _dispatcher.InvokeAndFlushAsync(_eventQueue, delegate
		{
			VerifyAccess();
			return _viewEditor.ModifyView(View3D, viewProperties.Name, viewProperties.Camera, viewProperties.SunPosition);
		});
	}

	/// <summary>
	/// Unlike VerifyAccess, this never throws and does not check document access; RevitViews uses
	/// it to find wrappers whose element was deleted.
	/// </summary>
	public bool IsValid()
	{
		return View3D.IsValidObject;
	}

	/// <summary>
	/// Each dispatched operation calls this first, so a wrapper for a deleted view fails with
	/// ObjectInvalidException instead of reading an invalid element. Document must be a
	/// RevitDocument, or the cast throws.
	/// </summary>
	public void VerifyAccess()
	{
		RevitDocument revitDocument = (RevitDocument)Document;
		revitDocument.VerifyAccess();
		if (!View3D.IsValidObject)
		{
			throw new ObjectInvalidException(this);
		}
	}
}
