/*
 * Scans a horizon texture folder on disk and wraps each file found as an IHorizonTexture. The
 * constructor fixes RelativePath under the renderer texture directory, and CombinedPath resolves
 * it against the application root. Each call to GetAvailableTextures rescans the folder. Each
 * texture's FileName is rebuilt under a fixed relative prefix rather than its disk location.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eltador.IO;

namespace Eltador.EltadorSettings
{
    public class HorizonTexturesProvider : IHorizonTexturesProvider
    {
        public string RelativePath { get; }

        /// <summary>
        /// This is the bare id "whiteGround" with no extension, the same form GetAvailableTextures
        /// produces for Id.
        /// </summary>
        public static string DefaultHorizonSource => WhiteGroundFileName;

        private readonly IApplicationDirectories _applicationDirectories;

        private const string BaseTexturePath = @"..\Textures\Horizons\";
        private const string WhiteGroundFileName = "whiteGround";

        public HorizonTexturesProvider(IApplicationDirectories applicationDirectories)
        {
            _applicationDirectories = applicationDirectories;
            RelativePath = Path.Combine(_applicationDirectories.PathToRendererTextures, "Horizons");
        }

        private string CombinedPath => Path.Combine(_applicationDirectories.RootPath, RelativePath);

        public IEnumerable<IHorizonTexture> GetAvailableTextures()
        {
            // The method is an iterator, so this scan, and any exception from a missing folder,
            // happens on the first MoveNext rather than at the call.
            var files = Directory.GetFiles(CombinedPath).ToList();

            foreach (var file in files)
            {
                // Only the file name is kept from the disk path, so a scanned "sky.png" becomes
                // "..\Textures\Horizons\sky.png" with id "sky".
                var combined = Path.Combine(BaseTexturePath, Path.GetFileName(file));
                var id = Path.GetFileNameWithoutExtension(combined);
                yield return new HorizonTexture(combined, id);
            }
        }

        private class HorizonTexture : IHorizonTexture
        {
            public HorizonTexture(string fileName, string id)
            {
                FileName = fileName;
                Id = id;
            }

            public string FileName { get; }
            public string Id { get; }
        }
    }
}
