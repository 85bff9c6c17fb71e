namespace Eltador.RendererApi
{
    /// <summary>
    /// Rendering performance level. Higher rendering level results in more sophisticated
    /// and intelligent (raytraced) light sources.
    /// </summary>
	public enum QualityLevel : byte
	{
        /// <summary>
        /// performance architectural preview rendering quality
        /// </summary>
        DRAFT = 0,
        
        /// <summary>
        /// standard architectural presentation quality
        /// </summary>
        MEDIUM,
        
        /// <summary>
        /// high-end architectural presentation quality
        /// </summary>
        HIGH,
        
        /// <summary>
        /// intensive architectural visualization rendering quality
        /// </summary>
        ULTRA,
    }
}
