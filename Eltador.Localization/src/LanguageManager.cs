/*
 * Sets one culture across this assembly's exported types that have a property named Culture, and
 * lists the languages it can offer. SetLanguage stores the culture, then writes it into each
 * cached property.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Eltador.Localization;

public static class LanguageManager
{
	/// <summary>
	/// Built once when the class is first used; SetValue with a null target requires each property
	/// to be static.
	/// </summary>
	private static readonly PropertyInfo[] CultureProperties = Assembly.GetExecutingAssembly()
		.GetExportedTypes()
		.Select(t => t
			.GetProperty("Culture"))
		.Where(p => p != null)
		.ToArray();

	public static CultureInfo CurrentLanguage { get; private set; }

	public static void SetLanguage(CultureInfo language)
	{
		CurrentLanguage = language;

		foreach (PropertyInfo info in CultureProperties)
			info.SetValue(null, language);
	}

	public static CultureInfo[] GetSupportedLanguages()
	{
		var neutralLanguage = CultureInfo.GetCultureInfo(Assembly.GetExecutingAssembly().GetCustomAttribute<NeutralResourcesLanguageAttribute>().CultureName);
		string executingAssemblyPath = Assembly.GetExecutingAssembly().Location;

		// Satellite assemblies sit in folders named by culture, so a match under "de" yields the
		// culture "de".
		var result = Directory.GetFiles(Path.GetDirectoryName(executingAssemblyPath), Path.GetFileNameWithoutExtension(executingAssemblyPath) + ".resources.dll", SearchOption.AllDirectories)
			.Select(p => CultureInfo.GetCultureInfo(Path.GetFileName(Path.GetDirectoryName(p))))
			.ToList();

		// The neutral language has no satellite assembly, so it is added here; Distinct drops
		// repeats.
		result.Add(neutralLanguage);

		return result.Distinct().ToArray();
	}
}
