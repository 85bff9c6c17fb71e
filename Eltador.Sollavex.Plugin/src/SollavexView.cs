/*
 * Wraps one view of an open CAD document and exposes its camera, sun position and name to the
 * host, reading and writing through the wrapped view API. Most reads and writes run inside
 * InvokeAsync callbacks of the CAD dispatcher for the owning document. SetAsync applies the
 * requested properties inside a single undo step, reports one result per property, and cancels the
 * step when none succeeded. ViewEntry can be replaced by the owning views collection when a rename
 * is detected, and Name always follows the current entry. Section planes are always reported as
 * absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.Views;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Api.Delegates;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using ViewEntry = Eltador.Sollavex.Plugin.Models.ViewEntry;
using Eltador.Sollavex.Plugin.Camera;
using Eltador.Sollavex.Plugin.Dispatching;

namespace Eltador.Sollavex.Plugin;

public class SollavexView : ISollavexView
{
    private readonly IWrappedViewApi _viewApi;
    private readonly IWrappedNameValidationApi _nameValidationApi;
    private readonly ISollavexCameraParser _cameraParser;
    private readonly ICurrentRenderingStateProvider _renderStateProvider;
    private readonly ICadDispatcher _cadDispatcher;
    private readonly IWrappedUndoApi _undoApi;

    /// <summary>
    /// Settable so SollavexViews.UpdateViews can swap in the entry carrying a new name for the same
    /// Id; Name and every view API call read the current entry's Id.
    /// </summary>
    public ViewEntry ViewEntry { get; set; }
    public ICadDocument Document { get; }

    public string Name => ViewEntry.Name;

    public SollavexView(ICadDocument document,
                           ViewEntry viewEntry,
                           IWrappedViewApi viewApi,
                           IWrappedNameValidationApi nameValidationApi,
                           ISollavexCameraParser cameraParser,
                           ICurrentRenderingStateProvider renderStateProvider,
                           ICadDispatcher cadDispatcher,
                           IWrappedUndoApi undoApi)
    {
        Document = document;
        ViewEntry = viewEntry;
        _viewApi = viewApi;
        _nameValidationApi = nameValidationApi;
        _cameraParser = cameraParser;
        _renderStateProvider = renderStateProvider;
        _cadDispatcher = cadDispatcher;
        _undoApi = undoApi;
    }

    public Task<Eltador.Cad.Views.Camera> GetCameraAsync()
    {
        return _cadDispatcher.InvokeAsync(Document, () =>
        {
            // No view data for this Id means the view is gone from the document, so the call fails
            // with ObjectInvalidException carrying this view.
            if(!_viewApi.TryGetViewData(ViewEntry.Id, out var viewData))
            {
                throw new ObjectInvalidException(this);
            }

            // The parser turns the raw view data into the host's Camera.
            return _cameraParser.ParseViewData(viewData);
        });
    }

    public Task<SunPosition?> GetSunPositionAsync()
    {
        return _cadDispatcher.InvokeAsync<SunPosition?>(Document, () =>
        {
            var heliodon = _viewApi.GetHeliodonForView(ViewEntry.Id);

            // A view without a heliodon yields a null sun position rather than an error.
            if(heliodon == null)
            {
                return null;
            }

            // Latitude, longitude, north angle and local time are copied field by field into a
            // place-and-time sun position.
            return new PlaceAndTimeSunPosition()
            {
                GeoLocation = new()
                {
                    Latitude = heliodon.Latitude,
                    Longitude = heliodon.Longitude,
                    NorthAngle = heliodon.NorthAngle
                },
                LocalTime = heliodon.LocalTime
            };
        });
    }

    public Task<SectionPlane?> GetSectionPlaneAsync()
    {
        // No section plane is ever reported for a view.
        return Task.FromResult<SectionPlane?>(null);
    }

    public Task<ViewSectionPlanes> GetViewSectionPlanesAsync() => Task.FromResult(ViewSectionPlanes.NoAssociatedSectionPlanes);

    public async Task<IFlatWorldHandle> ExportWorldAsync(IExportProgress exportProgress)
    {
        // Reports a starting value of 0 with this view's name before the export begins.
        await exportProgress.ReportProgressAsync(new(0, string.Format(Localization.Commands.Start_Progress_View_Name, Name)));

        // Export is delegated to the session of the current rendering state with this view, and
        // its result is wrapped with a fresh FlatWorldContext; this call is not routed through the
        // dispatcher.
        return new FlatWorldHandle(await _renderStateProvider.CurrentState.Session.ExportViewAndRestoreViewStateAsync(this), new FlatWorldContext());
    }

    public async Task<ViewProperty[]> GetLockedPropertiesAsync()
    {
        // Returns an empty array from the dispatcher, so no view property is reported as locked.
        return await _cadDispatcher.InvokeAsync(Document, () => Array.Empty<ViewProperty>());
    }

    public async Task<(ViewProperty Property, ViewPropertySetResult Result)[]> SetAsync(ViewProperties viewProperties)
    {
        return await _cadDispatcher.InvokeAsync(Document, () =>
        {
            // Assigned inside the undo callback and returned once the undo scope has finished.
            var setWorked = Array.Empty<(ViewProperty ViewProperty, ViewPropertySetResult Result)>();

            _undoApi.ExecuteInUndoScope(Localization.Sollavex.View_SaveView_UndoStep_Name, () =>
            {
                // SetProperties is a lazy iterator, so ToArray is what actually performs the
                // rename and camera update inside this undo scope; without it nothing would run
                // here and the changes would fall outside the undo step.
                setWorked = SetProperties(viewProperties).ToArray();

                // If no entry succeeded the undo step is cancelled, e.g. a request with only a sun
                // position yields [(SunPosition, Ignored)] and cancels; the results are still
                // returned to the caller.
                if(!setWorked.Any(r => r.Result == ViewPropertySetResult.Succeeded))
                {
                    return UndoResult.Cancel;
                }
                
                return UndoResult.Ok;
            });

            return setWorked;
        });
    }
    
    /// <summary>
    /// Yields one (property, outcome) pair per requested property, in the order name, sun position,
    /// camera; properties left null in viewProperties produce no entry.
    /// </summary>
    private IEnumerable<(ViewProperty ViewProperty, ViewPropertySetResult Result)> SetProperties(ViewProperties viewProperties)
    {
        if(viewProperties.Name is { } newName)
        {
            // name can be "set" only if the name is the same or if it is renamed into a valid name.
            if(newName == Name)
            {
                yield return (ViewProperty.Name, ViewPropertySetResult.Succeeded);
            }
            else
            {
                // The && short-circuits, so TryRenameView runs only when validation returns Valid;
                // a duplicate or too-long name reports Failed without touching the view.
                var renameSucceeded = _nameValidationApi.ValidateName(newName) == NameValidationResult.Valid &&
                                      _viewApi.TryRenameView(ViewEntry.Id, newName);
                yield return (ViewProperty.Name, renameSucceeded ? ViewPropertySetResult.Succeeded : ViewPropertySetResult.Failed);
            }
        }

        if(viewProperties.SunPosition is not null)
        {
            // A sun position is accepted but not applied, so it is reported as Ignored.
            yield return (ViewProperty.SunPosition, ViewPropertySetResult.Ignored);
        }

        if(viewProperties.Camera is { } sollavexCamera)
        {
            // The API's perspective distance is combined with the requested camera to build the
            // view data.
            var distance = _viewApi.GetPerspectiveDistance();
            var viewData = _cameraParser.CreateViewData(sollavexCamera, distance);
            var updateSucceeded = _viewApi.TryUpdateViewCamera(ViewEntry.Id, viewData);
            var result = updateSucceeded ? ViewPropertySetResult.Succeeded : ViewPropertySetResult.Failed;
            // One camera update writes both orientation and projection, so its outcome is reported
            // for both properties.
            yield return (ViewProperty.CameraOrientation, result);
            yield return (ViewProperty.CameraProjection, result);

            // Note: Focal Length (ViewProperty.FocalLength) isn't calculated since it needs a sensor size. This seems to be not available in Sollavex
        }
    }
}
