namespace Eltador.Gui.SiteContext
{
	/// <summary>
	/// Defines how the map area selection changes shape while it is being resized.
	/// </summary>
	public enum MapAreaResizeBehavior
	{
		Standard,
		Symmetric
	}
}
