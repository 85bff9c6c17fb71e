/*
 * Proxies the asset service. Its placement strategies and transformation capabilities are copied
 * once at creation, and three events are relayed. AssetPlaced and LinkAssetToFamilyRequested carry
 * serialized arguments, and the latter also carries a result, the chosen family, back to the side
 * that raised it. Placement strategies travel as remote references, so
 * RemoteAssetPlacementStrategy is configured at the end of Configure so that those references can
 * be read.
 */
using Eltador.Cad.Assets;
using Eltador.Remote;

namespace Eltador.Cad.Remote
{
    public class RemoteCadAssets : RemoteProxy<ICadAssets>, ICadAssets
    {
        public required IAssetPlacementStrategy[] PlacementStrategies { get; init; }
        public required TransformationCapabilities AssetTransformationCapabilities { get; init; }

        public event EventHandler<AssetPlacedEventArgs>? AssetPlaced;
        public event EventHandler<AsyncEventArgs>? OpenAssetLibraryRequested;

        public event EventHandler<LinkAssetToFamilyEventArgs>? LinkAssetToFamilyRequested;

        public static void Configure(IRemoteLogicConfigurator logic)
        {
            var type = logic.DefineType<ICadAssets, RemoteCadAssets>();

            type.Factory(MethodIds.Cad_Assets_Initialize,
                static (response, target) =>
                {

                    // Strategies go out as a reference list, so the reader gets proxies back in
                    // the same order, followed by the capabilities value; the reader must read
                    // them in that same sequence.
                    response.WriteReferences(target.PlacementStrategies);

                    // transformation capabilities
                    var capabilities = target.AssetTransformationCapabilities;
                    response.Write(capabilities);
                },
                static async response =>
                {
                    var placementStrategies = await response.ReadReferencesAsync<IAssetPlacementStrategy>();

                    var capabilities = response.ReadTransformationCapabilities();

                    return new RemoteCadAssets()
                    {
                        PlacementStrategies = placementStrategies,
                        AssetTransformationCapabilities = capabilities,
                    };
                });

            type.Event(
                MethodIds.Cad_Assets_AssetPlaced,
                static (ICadAssets target, EventHandler<AssetPlacedEventArgs> handler) => target.AssetPlaced += handler,
                static (ICadAssets target, EventHandler<AssetPlacedEventArgs> handler) => target.AssetPlaced -= handler,
                static (RemoteCadAssets target) => target.AssetPlaced,
                static (request, args) =>
                {
                    // Field order here must match the reader below: the Guid id, then the source
                    // enum as an int, then the strategy reference.
                    request.Write(args.AssetId);
                    request.Write((int)args.AssetSource);
                    request.WriteReference(args.Strategy);
                },
                static async request =>
                {
                    var assetId = request.ReadGuid();
                    // The int is cast back to AssetSourceType without a range check, so an unknown
                    // value arrives as an undefined enum value rather than failing.
                    var assetSource = (AssetSourceType)request.ReadInt32();
                    var strategy = await request.ReadReferenceAsync<IAssetPlacementStrategy>();

                    return new AssetPlacedEventArgs()
                    {
                        AssetId = assetId,
                        AssetSource = assetSource,
                        Strategy = strategy,
                    };
                });

            type.Event(
                MethodIds.Cad_Assets_OpenAssetLibraryRequested,
                static (ICadAssets target, EventHandler<AsyncEventArgs> handler) => target.OpenAssetLibraryRequested += handler,
                static (ICadAssets target, EventHandler<AsyncEventArgs> handler) => target.OpenAssetLibraryRequested -= handler,
                static (RemoteCadAssets target) => target.OpenAssetLibraryRequested);

            // Round-trips a family choice: the arguments go out, the receiving side may set
            // SelectedFamily, and the two trailing lambdas carry that choice back as an index.
            type.Event(
                MethodIds.Cad_Assets_LinkAssetToFamilyRequested,
                static (ICadAssets target, EventHandler<LinkAssetToFamilyEventArgs> handler) => target.LinkAssetToFamilyRequested += handler,
                static (ICadAssets target, EventHandler<LinkAssetToFamilyEventArgs> handler) => target.LinkAssetToFamilyRequested -= handler,
                static (RemoteCadAssets target) => target.LinkAssetToFamilyRequested,
                static (request, args) =>
                {
                    request.Write(args.AssetToLink.Id);
                    request.Write((int)args.AssetToLink.AssetSource);

                    // note: we can't pass the families as a binary reference, as they are
                    // are among the system parameters, not the type object, so we can only
                    // clone them over to the client side and re-hook them by index
                    request.Write(args.AvailableFamilies);
                },
                static async request =>
                {
                    var guid = request.ReadGuid();
                    var assetSource = (AssetSourceType)request.ReadInt32();
                    var assetToLink = new AssetReference() { Id = guid, AssetSource = assetSource };
                    // Families are rebuilt as copies from the stream, so the receiver's array has
                    // the sender's order but not the sender's objects.
                    var availableFamilies = await request.ReadFamiliesAsync();

                    return new LinkAssetToFamilyEventArgs()
                    {
                        AssetToLink = assetToLink,
                        AvailableFamilies = availableFamilies,
                    };
                },
                static (response, args) =>
                {
                    // No selection is encoded as -1.
                    if (args.SelectedFamily == null)
                    {
                        response.Write(-1);
                        return;
                    }

                    // FindIndex compares Family values with ==, so a selection that is not in
                    // AvailableFamilies also yields -1. For example, with families A, B and C and
                    // B chosen, the index written is 1.
                    var selectedFamilyIndex = Array.FindIndex(args.AvailableFamilies, x => x.Family == args.SelectedFamily);
                    response.Write(selectedFamilyIndex);
                },
                static (response, args) =>
                {
                    var index = response.ReadInt32();
                    // A negative index leaves SelectedFamily unchanged. Otherwise the index maps
                    // into the raising side's own array, so index 1 gives that side its own B
                    // family rather than the copy. An index past the end of the array throws.
                    if (index >= 0)
                    {
                        args.SelectedFamily = args.AvailableFamilies[index].Family;
                    }

                    // The reader does no asynchronous work, so it returns a completed task.
                    return Task.FromResult(0);
                });

            RemoteAssetPlacementStrategy.Configure(logic);
        }
    }
}
