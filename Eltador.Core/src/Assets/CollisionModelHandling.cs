namespace Eltador.Assets
{
	/// <summary>
	/// Defines how/whether embedded collision models are extracted on asset package creation
	/// </summary>
	public enum CollisionModelHandling
	{
		/// <summary>
		/// no collision model extracted
		/// </summary>
		None,
		/// <summary>
		/// the collision model is set to contain the current gltf model        
		/// </summary>
		CurrentFile,
		/// <summary>
		/// the collision model is set to contain the most suitable other file         
		/// </summary>
		AccompanyingFile
	}
}
