/*
 * Converts AssetSourceType values to and from the fixed texts REMOTE and LOCAL, so text written by
 * Format is read back to the same value by TryParse.
 */
using System;

using Eltador.Cad.Assets;

namespace Eltador.Revit.Plugin.EltadorAssets
{
    public static class AssetSourceTypeSerializer
    {
        private const string TextForRemote = "REMOTE";
        private const string TextForLocal = "LOCAL";

        public static string Format(AssetSourceType assetSourceType)
        {
            switch (assetSourceType)
            {
                case AssetSourceType.Remote:
                    return TextForRemote;
                case AssetSourceType.Local:
                    return TextForLocal;
                default:
                    // Any other value, such as an undefined integer cast to the enum, throws
                    // rather than producing text that TryParse could not read back.
                    throw new ArgumentOutOfRangeException(nameof(assetSourceType), assetSourceType, null);
            }
        }

        public static bool TryParse(string text, out AssetSourceType assetSourceType)
        {
            // Matching is exact and case-sensitive, so "local" or null text reaches the default
            // branch.
            switch (text)
            {
                case TextForRemote:
                    assetSourceType = AssetSourceType.Remote;
                    return true;
                case TextForLocal:
                    assetSourceType = AssetSourceType.Local;
                    return true;
                default:
                    // On failure the out value is still Remote, so callers must check the return
                    // value.
                    assetSourceType = AssetSourceType.Remote;
                    return false;
            }
        }
    }
}
