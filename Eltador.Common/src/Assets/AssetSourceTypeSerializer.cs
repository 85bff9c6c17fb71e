/*
 * Converts AssetSourceType values to and from fixed upper-case text, so that Format and TryParse
 * read back each other's output for both Remote and Local.
 */
using System;
using Eltador.Cad.Assets;

namespace Eltador.Assets
{
    public static class AssetSourceTypeSerializer
    {
        private const string TextForRemote = "REMOTE";
        private const string TextForLocal = "LOCAL";

        public static string Format(AssetSourceType assetSourceType)
        {
            switch(assetSourceType)
            {
                case AssetSourceType.Remote: return TextForRemote;
                case AssetSourceType.Local: return TextForLocal;
                // Any other value, such as an integer cast to the enum, throws instead of
                // producing text that TryParse would reject.
                default: throw new ArgumentOutOfRangeException(nameof(assetSourceType), assetSourceType, null);
            }
        }

        public static bool TryParse(string text, out AssetSourceType assetSourceType)
        {
            // Matching is exact and case-sensitive, so "remote" or null falls to the default
            // branch and returns false.
            switch(text)
            {
                case TextForRemote: assetSourceType = AssetSourceType.Remote; return true;
                case TextForLocal: assetSourceType = AssetSourceType.Local; return true;
                default:
                    assetSourceType = default;
                    return false;
            }
        }
    }
}
