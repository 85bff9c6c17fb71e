/*
 * Derives the standalone directory layout from the folder returned by GetFileDir for this
 * assembly. The binaries folder is that folder, and the root is its parent. Textures sit in the
 * root's SystemData\Textures. For example, binaries in <root>\Bin64 give the root <root> and
 * textures in <root>\SystemData\Textures. Localization, the launcher folder and the glTF converter
 * path all use the binaries folder. Each path the standalone host does not provide throws
 * NotSupportedException when read.
 */
using System.IO;
using Eltador.IO;

namespace Eltador.Host
{
    public class StandaloneApplicationDirectories : IApplicationDirectories
    {
        private readonly string _bin64Dir;

        public StandaloneApplicationDirectories()
        {
            _bin64Dir = typeof(StandaloneApplicationDirectories).Assembly.GetFileDir();
            RootPath = Path.GetDirectoryName(_bin64Dir);
            PathToRendererTextures = Path.Combine(RootPath, "SystemData", "Textures");
        }

        public string RootPath { get; }
        public string PathToRendererBinaries => _bin64Dir;
        public string PathToRendererTextures { get; }
        public string ProxyPluginAssemblyFile => throw new System.NotSupportedException();
        public string PluginEntryFile => throw new System.NotSupportedException();
        public string PluginEntryDirectory => throw new System.NotSupportedException();
        public string PathToDependencyInstaller => throw new System.NotSupportedException();
        public string EltadorApplicationExe => throw new System.NotSupportedException();
        public string LocalizationBaseDir => _bin64Dir;
        public string CustomAssetEditorLauncherExe => throw new System.NotSupportedException();
        public string EltadorStandaloneHostLauncherDir => _bin64Dir;
        public string AssetConverterGltfExe => Path.Combine(PathToRendererBinaries, "AssetConverterglTF.exe");
    }
}
