namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    /// <summary>
    /// Each tag packs four bytes into a uint; the low byte is the distinguishing letter and the
    /// upper three bytes are shared by all tags. New tags should keep the shared upper bytes and
    /// use an unused low byte, and Undefined stays 0.
    /// </summary>
    public enum EltadorDataTagTypes : uint
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0, // (byte)0

        /// <summary>
        /// EltadorCollaborationTag
        /// </summary>
        EltadorCollaborationTag = 0x456E7343, //(byte)'C', (byte)0x73, (byte)0x6E, (byte)0x45
        
        /// <summary>
        /// EltadorPresetTag
        /// </summary>
        EltadorPresetTag = 0x456E7350, // (byte)'P', (byte)0x73, (byte)0x6E, (byte)0x45
        
        /// <summary>
        /// EltadorViewTag
        /// </summary>
        EltadorViewTag = 0x456E7356, //(byte)'V', (byte)0x73, (byte)0x6E, (byte)0x45
        
        /// <summary>
        /// EltadorViewFavoritesTag
        /// </summary>
        EltadorViewFavoritesTag = 0x456E7346, //(byte)'F', (byte)0x73, (byte)0x6E, (byte)0x45
        
        /// <summary>
        /// EltadorSiteContextConfigurationTag
        /// </summary>
        EltadorSiteContextConfigurationTag = 0x456E7353, //(byte)'S', (byte)0x73, (byte)0x6E, (byte)0x45   
        
        /// <summary>
        /// EltadorSiteContextDataTag
        /// </summary>
        EltadorSiteContextDataTag = 0x456E7344, //(byte)'D', (byte)0x73, (byte)0x6E, (byte)0x45   
    }
}
