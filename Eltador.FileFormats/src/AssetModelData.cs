/*
 * Holds a project's optional source and physics glTF data, plus material packages keyed by string.
 */
using System.Collections.Generic;

namespace Eltador.FileFormats
{
    public class AssetModelData
    {
        public GltfData? SourceGtlf { get; set; }

        public GltfData? PhysGtlf { get; set; }

        public Dictionary<string, AssetMaterialPackage> MaterialPackages { get; } = new();
    }
}
