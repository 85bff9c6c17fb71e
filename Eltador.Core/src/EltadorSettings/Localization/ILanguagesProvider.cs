using System.Collections.Generic;
using System.Globalization;

namespace Eltador.EltadorSettings.Localization
{
	/// <summary>
	/// Provides language specific functionality.
	/// </summary>
	public interface ILanguagesProvider
	{
		/// <summary>
		/// Gets the collection of supported languages.
		/// </summary>
		IReadOnlyCollection<CultureInfo> SupportedLanguages { get; }

		/// <summary>
		/// Gets the currently active language.
		/// </summary>
		CultureInfo ActiveLanguage { get; }

		/// <summary>
		/// Gets the default language as defined by the assembly.
		/// </summary>
		CultureInfo AssemblyDefaultLanguage { get; }

		/// <summary>
		/// Sets the active language to the specified locale.
		/// </summary>
		void SetActiveLanguage(string languageCode);
	}
}
