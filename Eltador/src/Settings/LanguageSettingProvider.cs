/*
 * Finds the culture for the plugin from a JSON settings file under the company directory in the
 * user's Documents folder, and falls back to en-US. GetPluginLanguage runs three steps in order:
 * the file must exist, it must read and parse as a JSON object, and its language value must
 * resolve to a culture. If any step fails, the method returns the default culture instead of
 * throwing. Read, parse and culture errors are logged as warnings, while a missing file, key or
 * value is not logged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using Eltador.FileSystem;
using Eltador.IO;
using Newtonsoft.Json.Linq;

namespace Eltador.Settings;

public class LanguageSettingProvider : ILanguageSettingProvider
{
    private static readonly CultureInfo DefaultCulture = CultureInfo.GetCultureInfo("en-US");

    private const string SettingsDirectoryName = "Settings";

    private const string SettingsFileName = "settings.json";

    /// <summary>
    /// A dotted JSON path that walks nested objects, so the file is expected to look like
    /// {"Settings":{"Language":{"Value":"de-DE"}}}.
    /// </summary>
    private const string LanguageSettingToken = "Settings.Language.Value";
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly ILogger _logger;
    private readonly string _userSettingsFilePath;

    public LanguageSettingProvider(IFileSystemProvider fileSystemProvider, ILogger logger)
    {
        _fileSystemProvider = fileSystemProvider;
        _logger = logger;
        // The path is fixed here in the constructor, but the file is read again on every
        // GetPluginLanguage call, so later edits to it are picked up.
        var settingsDirectory = CompanyDirectoryProvider.Instance.GetCompanyDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        _userSettingsFilePath = Path.Combine(settingsDirectory, SettingsDirectoryName, SettingsFileName);
    }

    public CultureInfo GetPluginLanguage()
    {
        if (!_fileSystemProvider.Exists(_userSettingsFilePath))
        {
            return DefaultCulture;
        }

        if (!TryReadSettings(out var parsedSettingsJson))
        {
            return DefaultCulture;
        }

        if (!TryDeserializeLanguageSetting(parsedSettingsJson, out var languageSetting))
        {
            return DefaultCulture;
        }

        return languageSetting;
    }

    private bool TryReadSettings([NotNullWhen(true)] out JObject? parsedSettingsJson)
    {
        parsedSettingsJson = null;

        try
        {
            var settingsJson = _fileSystemProvider.ReadAllText(_userSettingsFilePath);
            parsedSettingsJson = JObject.Parse(settingsJson);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, $"Unable to load settings file: {_userSettingsFilePath}", LogLevel.Warning);
            return false;
        }
    }

    private bool TryDeserializeLanguageSetting(JToken parsedSettingsJson, [NotNullWhen(true)] out CultureInfo? cultureInfo)
    {
        var languageToken = parsedSettingsJson.SelectToken(LanguageSettingToken);

        if (languageToken == null)
        {
            cultureInfo = null;
            return false;
        }

        var cultureName = languageToken.Value<string>();
        // A JSON null value gives null here, and the default culture is used.
        if (cultureName == null)
        {
            cultureInfo = null;
            return false;
        }

        try
        {
            // GetCultureInfo throws CultureNotFoundException for a name it cannot resolve; the
            // catch turns that into a false result.
            cultureInfo = CultureInfo.GetCultureInfo(cultureName);
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, $"Invalid culture in settings file: {cultureName}", LogLevel.Warning);
            cultureInfo = null;
            return false;
        }

        return true;
    }
}
