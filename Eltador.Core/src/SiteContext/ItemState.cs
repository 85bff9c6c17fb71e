namespace Eltador.SiteContext;

/// <summary>
/// A <see cref="T:Eltador.SiteContext.SiteContextRendererItem" /> may either not be sent to the renderer, sent and visible, or sent but hidden.
/// </summary>
internal enum ItemState
{
	/// <summary>
	/// The item has not been sent.
	/// </summary>
	Unsent,
	/// <summary>
	/// The item has been sent and is hidden.
	/// </summary>
	Hidden,
	/// <summary>
	/// The item has been sent and is visible.
	/// </summary>
	Visible
}
