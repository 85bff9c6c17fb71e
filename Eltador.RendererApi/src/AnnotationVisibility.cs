namespace Eltador.RendererApi
{
    /// <summary>
    /// Configures the rendering of UI elements (controls, compasses etc.)
    /// </summary>
	public enum AnnotationVisibility : int
	{
		/// <summary>
		/// default mode - behind excluded objects in normal view, in front of geometry when annotation mode is on
		/// </summary>
		DEFAULT = 0,

		/// <summary>
		/// always behind geometry
		/// </summary>
		BEHIND_GEOMETRY,
	}
}
