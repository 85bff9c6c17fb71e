/*
 * Runs one asset placement action at a time and turns its exceptions into placement results, so
 * callers get a result object instead of an exception. A flag marks a running action, and a second
 * call made while one is being awaited gets a failed result at once. The flag is cleared however
 * the action ends.
 */
using System;
using System.Threading.Tasks;
using Autodesk.Revit.Exceptions;
using Eltador.Cad.Assets;
using Eltador.Localization;
using InvalidOperationException = Autodesk.Revit.Exceptions.InvalidOperationException;
using OperationCanceledException = Autodesk.Revit.Exceptions.OperationCanceledException;
using RevitLocalization = Eltador.Localization.Revit;

namespace Eltador.Revit.Plugin.Assets.Placement;

public class AssetPlacementContext
{
    private readonly ILogger _logger;
    /// <summary>
    /// Set before the action is awaited and reset in finally, so a faulted or canceled action does
    /// not leave placement blocked.
    /// </summary>
    private bool _isPlacing;
    private const bool ShouldReturnToAssetLibrary = true;

    public AssetPlacementContext(ILogger logger)
    {
        this._logger = logger;
    }

    public async Task<AssetPlacementResult> ExecuteAsync(PlacementActionAsync actionAsync)
    {
        if (this._isPlacing)
        {
            return AssetPlacementResult.CreateFailed(ShouldReturnToAssetLibrary, RevitLocalization.Assets_PlacementActive_Body);
        }

        this._isPlacing = true;
        try
        {
            return await actionAsync();
        }
        catch (Exception exception)
        {
            return this.HandleException(exception);
        }
        finally
        {
            this._isPlacing = false;
        }
    }

    private AssetPlacementResult HandleException(Exception exception)
    {
        switch (exception)
        {
            // Only the Revit cancellation exception aliased above counts as a cancel. A System
            // cancellation exception falls through to the default case and is reported as a
            // failure with its message.
            case OperationCanceledException:
                return AssetPlacementResult.CreateCanceled(ShouldReturnToAssetLibrary);
            case InvalidOperationException invalidOperationException:
                this._logger.LogException(invalidOperationException);
                return AssetPlacementResult.CreateFailed(ShouldReturnToAssetLibrary, RevitLocalization.Ribbon_ActiveDoc_NoViewSelected_Name);
            default:
                this._logger.LogException(exception);
                return AssetPlacementResult.CreateFailed(ShouldReturnToAssetLibrary, exception.Message);
        }
    }

    public delegate Task<AssetPlacementResult> PlacementActionAsync();
}
