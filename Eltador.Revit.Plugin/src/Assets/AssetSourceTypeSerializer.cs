/*
 * Converts asset source types to and from fixed uppercase text tokens. Format turns a type into
 * its token, and TryParse turns a token back into a type.
 */
using System;
using Eltador.Cad.Assets;

namespace Eltador.Revit.Plugin.Assets
{
    public static class AssetSourceTypeSerializer
    {
        private const string TextForRemote = "REMOTE";
        private const string TextForLocal = "LOCAL";
        /// <summary>
        /// Any value other than Remote or Local throws ArgumentOutOfRangeException, so only these
        /// two can be written.
        /// </summary>
        public static string Format(AssetSourceType assetSourceType) => assetSourceType switch
        {
            AssetSourceType.Remote => TextForRemote,
            AssetSourceType.Local => TextForLocal,
            _ => throw new ArgumentOutOfRangeException(nameof(assetSourceType), assetSourceType, null)
        };

        /// <summary>
        /// Matching is exact and case-sensitive, so "remote" fails. Null or unknown text takes the
        /// default branch, which sets the default type and returns false.
        /// </summary>
        public static bool TryParse(string text, out AssetSourceType assetSourceType)
        {
            switch (text)
            {
                case TextForRemote:
                    assetSourceType = AssetSourceType.Remote;
                    return true;
                
                case TextForLocal:
                    assetSourceType = AssetSourceType.Local;
                    return true;
                    
                default:
                    assetSourceType = default;
                    return false;
            }
        }
    }
}
