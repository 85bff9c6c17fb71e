/*
 * Command that asks RhinoAssets to open the asset library, which raises its
 * OpenAssetLibraryRequested event; the command returns that request's task unchanged.
 */
namespace Eltador.Rhino.Plugin.Commands;

using System.Threading.Tasks;
using Assets;
using global::Rhino;
using global::Rhino.Commands;

public class EltadorOpenAssetLibraryBrowserCommand : EltadorCommonCommand
{
    private readonly RhinoAssets _assets;

    public EltadorOpenAssetLibraryBrowserCommand(RhinoAssets assets)
    {
        _assets = assets;
    }

    protected override Task RunCoreAsync(RhinoDoc doc, RunMode mode)
    {
        return _assets.RequestOpenAssetLibraryAsync();
    }

    public override string EnglishName => "EltadorOpenAssetLibraryBrowserCommand";
}
