namespace Eltador.Cad.Views
{
	/// <summary>
	/// Provides data for the <see cref="ICadDocument.ViewRemoved" /> event.
	/// </summary>
	public sealed class ViewRemovedEventArgs : AsyncEventArgs
	{
		/// <summary>
		/// Gets the removed view.
		/// </summary>
		public required ICadView View { get; init; }
	}
}
