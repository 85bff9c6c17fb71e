using Eltador.Cad.Documents;

namespace Eltador.EltadorViews
{
	/// <summary>
	/// Provides facilities for creating <see cref="IEmbeddedEltadorViewsProvider"/> instances capable of sourcing named <see cref="EltadorViewData"/>.
	/// </summary>
	public interface IEmbeddedEltadorViewsProviderFactory
	{
		/// <summary>
		/// Creates and initializes a new instance of <see cref="IEmbeddedEltadorViewsProvider"/> for the currently open document in the host application.
		/// </summary>
		/// <param name="document">The <see cref="ICadDocument"/> related to this provider.</param>
		IEmbeddedEltadorViewsProvider CreateForDocument(ICadDocument document);
	}
}
