/*
 * Carries one serializable flag saying whether an asset format version check succeeded.
 */
namespace Eltador.AssetManagement
{
    using System;

    [Serializable]
    public class AssetFormatVersionValidationResponse
    {
        public bool Successful;
    }
}
