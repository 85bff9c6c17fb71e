/*
 * Places an asset interactively on a surface. On the UI thread through the dispatcher, it asks the
 * user to pick a surface, then a point constrained to it, and creates an asset instance at that
 * point. AssetPlaced is raised only when creation succeeds. Cancellation and unexpected input
 * results become canceled or failed results rather than exceptions.
 */
namespace Eltador.Rhino.Plugin.Assets
{
  using System;
  using System.Threading.Tasks;

  using Eltador.Assets;
  using Eltador.Cad.Assets;
  using Eltador.Localization;

  using global::Rhino;
  using global::Rhino.Commands;
  using global::Rhino.DocObjects;
  using global::Rhino.Geometry;
  using global::Rhino.Input;
  using global::Rhino.Input.Custom;

  /// <summary>
  /// The attribute and PlacementMode share one constant, so the registered mode string and the
  /// reported mode cannot diverge.
  /// </summary>
  [AssetPlacementType(SurfacePlacementType)]
  public class SurfacePlacementStrategy : IAssetPlacementStrategy
  {
    private const string SurfacePlacementType = "Surface";
    private readonly ICadDispatcher _dispatcher;

    public SurfacePlacementStrategy(ICadDispatcher dispatcher)
    {
      this._dispatcher = dispatcher;
    }

    public event EventHandler<AssetPlacedEventArgs> AssetPlaced;

    public string DisplayName => Rhino.Assets_Placement_Surface;

    public string PlacementMode => SurfacePlacementType;

    public Task<AssetPlacementResult> PlaceAssetAsync(PlaceableAsset asset, string parametricOptionsData)
      => this._dispatcher.InvokeAsync<AssetPlacementResult>(
        () =>
        {
          // Passing false for acceptNothing means the prompt does not accept an empty pick; the
          // filter limits picks to surfaces.
          var getTargetSurfaceResult = RhinoGet.GetOneObject(Rhino.AssetPlacement_TargetSurface_HelpText, false, ObjectType.Surface, out var surfaceObjRef);

          switch (getTargetSurfaceResult)
          {
            case Result.Cancel:
              return AssetPlacementResult.CreateCanceled(true);
            // A success that still returns no object reference falls through to the failure
            // branch.
            case Result.Success when (surfaceObjRef != null):
              break; // continue with the rest of the method
            default:
              return AssetPlacementResult.CreateFailed(
                true,
                $"{nameof(RhinoGet)}.{nameof(RhinoGet.GetOneObject)} returned {getTargetSurfaceResult}");
          }

          var getTargetPositionResult = new GetPoint();
          var surface = surfaceObjRef.Surface();
          // With off-object picking disabled, every accepted point lies on the chosen surface.
          getTargetPositionResult.Constrain(surface, false);

          RhinoApp.SetCommandPrompt(Rhino.AssetPlacement_TargetPoint_HelpText);
          // The point is taken on mouse up.
          var result = getTargetPositionResult.Get(true);

          switch (result)
          {
            case GetResult.Cancel:
              return AssetPlacementResult.CreateCanceled(true);
            case GetResult.Point:
              var targetPosition = getTargetPositionResult.Point();

              var placementResult = EltadorAssetManager.CreateAssetInstance(asset, targetPosition, parametricOptionsData);

              // A failed creation is returned as is, without raising AssetPlaced.
              if (placementResult.HasFailed)
              {
                return placementResult;
              }

              this.AssetPlaced?.Invoke(this, new AssetPlacedEventArgs
              {
                AssetId = asset.Id,
                AssetSource = asset.AssetSource,
                Strategy = this,
              });

              return placementResult;
            default:
              // Any other input result is reported as a failure that includes the raw result
              // value.
              return AssetPlacementResult.CreateFailed(true, $"{nameof(GetPoint)}.{nameof(GetPoint.Get)} returned {result}");
          }
        });
  }
}
