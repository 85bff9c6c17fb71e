namespace Eltador.SiteContext
{
	/// <summary>
	/// Defines the mouse editing mode for site context element
	/// </summary>
	public enum SiteContextInteractionTool
	{
		None,

		Translation,

		Rotation
	}
}
