/*
 * Saves the current 3D viewport as a temporary navigator view and returns a disposable scope.
 * Disposing the scope navigates back to that view and then deletes it. Callers wrap work that
 * changes the viewport in the scope and must handle a null scope when the snapshot could not be
 * made.
 */
using Eltador.Archicad.ArchicadApi.Exceptions;
using Eltador.Archicad.ArchicadApi;

namespace Eltador.Archicad.Plugin.Views.ViewManagement;

public class ViewStatePreserver : IViewStatePreserver
{
    private const string SnapshotViewName = "Eltador_OriginalView";

    private readonly IArchicadViewItemManager _viewManager;
    private readonly IHostApi _hostApi;
    private readonly ILogger _logger;

    public ViewStatePreserver(IArchicadViewItemManager viewManager, IHostApi hostApi, ILogger logger)
    {
        _viewManager = viewManager;
        _hostApi = hostApi;
        _logger = logger;
    }

    public IDisposable? BeginViewportPreservationScope()
    {
        try
        {
            // The current projection's isPersp decides whether the snapshot becomes a perspective
            // or an axonometric item.
            var getResult = _hostApi.ACWAPI_Environment_Get3DProjectionSets(out var projection3DInfo);
            if (getResult != HostApiErrCode.NoError)
                throw new ArchicadInternalException(getResult, nameof(ArchicadApi.IHostApi.ACWAPI_Environment_Get3DProjectionSets));

            // Default view settings are passed, and the item is left where CreateViewItem puts it,
            // with no parent or predecessor.
            var restoreViewItem = _viewManager.CreateViewItem(SnapshotViewName, projection3DInfo, default);

            return new RestoreViewportDisposable(_hostApi, _viewManager, _logger, restoreViewItem.guid);
        }
        catch (InvalidOperationException e)
        {
            // Only InvalidOperationException and its subtypes are logged and turned into a null
            // scope; other exceptions reach the caller.
            _logger.LogException(e);
            return null;
        }
    }

    private class RestoreViewportDisposable : IDisposable
    {
        private readonly IHostApi _hostApi;
        private readonly IArchicadViewItemManager _viewManager;
        private readonly ILogger _logger;
        /// <summary>
        /// This field is not readonly because it is passed by ref to the host.
        /// </summary>
        private Guid _restoreViewId;

        public RestoreViewportDisposable(IHostApi hostApi, IArchicadViewItemManager viewManager, ILogger logger,
            Guid restoreViewId)
        {
            _hostApi = hostApi;
            _viewManager = viewManager;
            _logger = logger;
            _restoreViewId = restoreViewId;
        }

        public void Dispose()
        {
            // The navigation result is not checked, so deletion is attempted even if returning to
            // the snapshot fails.
            _hostApi.ACWAPI_Automate_GoToView(ref _restoreViewId);
            try
            {
                _viewManager.DeleteViewItem(_restoreViewId);
            }
            catch (InvalidOperationException ex)
            {
                // A failed delete is only logged as a warning, which leaves the snapshot view in
                // the navigator.
                _logger.LogException(ex, "Couldn't delete view snapshot.", LogLevel.Warning);
            }
        }
    }
}
