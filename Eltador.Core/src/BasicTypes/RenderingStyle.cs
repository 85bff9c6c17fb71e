namespace Eltador.BasicTypes
{
	/// <summary>
	///		Denotes which rendering style for the model is used, unrelated to any stylistic rendering modes of the renderer independently.
	/// </summary>
	public enum RenderingStyle
	{
		/// <summary>
		///		The preview is done without a different style. There is no polystyrol, no white background mode, no project light render mode.
		/// </summary>
		NONE,

		/// <summary>
		///		The preview has a white background. There are no light sources except for ambient lighting.
		/// </summary>
		WHITE,

		/// <summary>
		///		The preview mimics polystyrol models by barely letting light through the materials.
		/// </summary>
		POLYSTYROL,

		/// <summary>
		///		Light view mode is active. That means the preview has a black background in combination with shiny materials and light sources through their materials only.
		/// </summary>
		LIGHT_VIEW
	}
}
