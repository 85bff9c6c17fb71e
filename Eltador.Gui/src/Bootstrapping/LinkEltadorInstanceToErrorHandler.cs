using Eltador.Gui.Renderer;
using Eltador.RendererApi;

namespace Eltador.Gui.Bootstrapping
{
	/// <summary>
	/// Takes all errors received in an <see cref="IEltadorInstance"/> and that were not marked as handled, and handles them
	/// using an <see cref="EltadorErrorHandler"/>.
	/// </summary>
	public class LinkEltadorInstanceToErrorHandler
	{
		/// <summary>
		/// Renderer errors are routed to the handler, whose answer decides whether the renderer is
		/// closed.
		/// </summary>
		public LinkEltadorInstanceToErrorHandler(IEltadorInstance instance, EltadorErrorHandler errorHandler) =>
			instance.OnRendererError += (sender, args) => args.ShouldCloseRenderer = errorHandler.ShouldCloseAfterRendererError(args.ErrorState);
	}
}
