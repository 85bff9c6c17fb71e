/*
 * Serializes asset placement by running one placement delegate at a time through ExecuteAsync and
 * turning any exception it throws into a result object. A flag is set before the delegate runs and
 * cleared in finally, so a call made while another is still pending fails at once with a
 * placement-active message. HandleException turns cancellation into a canceled result and logs
 * every other error before reporting it as a failure.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad.Assets;
using Eltador.Localization;
using Autodesk.Revit.Exceptions;
using static Eltador.Localization.Revit;
using InvalidOperationException = Autodesk.Revit.Exceptions.InvalidOperationException;
using OperationCanceledException = Autodesk.Revit.Exceptions.OperationCanceledException;

namespace Eltador.Revit.Plugin.EltadorAssets.Placement
{
    public class AssetPlacementContext
    {
        public delegate Task<AssetPlacementResult> PlacementActionAsync();

        private readonly ILogger _logger;
        private bool _isPlacing;
        /// <summary>
        /// Every result built in this class passes this true value as its first argument.
        /// </summary>
        private const bool ShouldReturnToAssetLibrary = true;

        public AssetPlacementContext(ILogger logger)
        {
            _logger = logger;
        }

        public async Task<AssetPlacementResult> ExecuteAsync(PlacementActionAsync actionAsync)
        {
            // A placement started before the previous one finishes, for example while that one
            // awaits a user pick, is rejected rather than queued, and the running placement keeps
            // the flag.
            if (_isPlacing)
            {
                return AssetPlacementResult.CreateFailed(ShouldReturnToAssetLibrary, Assets_PlacementActive_Body);
            }

            _isPlacing = true;
            try
            {
                return await actionAsync();
            }
            catch (Exception e)
            {
                return HandleException(e);
            }
            finally
            {
               // Cleared in finally, so both normal completion and a caught exception release the
               // guard for the next placement.
               _isPlacing = false;
            }
        }

        private AssetPlacementResult HandleException(Exception exception) 
        {
            switch (exception)
            {
                // This is Revit's cancel exception, aliased above rather than the System one, and
                // it yields a canceled result without logging.
                case OperationCanceledException _:
                    return AssetPlacementResult.CreateCanceled(ShouldReturnToAssetLibrary);
                case InvalidOperationException ioe:
                    _logger.LogException(ioe);
                    // Any Revit InvalidOperationException is reported with the no-view-selected
                    // text, whatever its own message says.
                    return AssetPlacementResult.CreateFailed( ShouldReturnToAssetLibrary, Ribbon_ActiveDoc_NoViewSelected_Name);
                default:
                    _logger.LogException(exception);
                    return AssetPlacementResult.CreateFailed(ShouldReturnToAssetLibrary, exception.Message);
            }
        }
    }
}
