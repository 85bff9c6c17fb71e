using Eltador.Cad.Documents;

namespace Eltador.EltadorSettings
{
	/// <summary>
	/// Defines an interface for creating an <see cref="IEmbeddedSettingsProvider"/> instance for an active document.
	/// </summary>
	public interface IEmbeddedSettingsProviderFactory
	{
		/// <summary>
		/// Creates a newly initiated instance of <see cref="IEmbeddedSettingsProvider"/> for the specified <paramref name="document"/>.
		/// </summary>
		/// <param name="document">The <see cref="ICadDocument"/> to confer the <see cref="IEmbeddedSettingsProvider"/>.</param>
		IEmbeddedSettingsProvider CreateForDocument(ICadDocument document);
	}
}
