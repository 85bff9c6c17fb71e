/*
 * Holds application settings in memory and persists them as one XML file in the local application
 * data folder. Unity runs Load after construction, which fills the properties from the file and
 * keeps the defaults for missing elements. Save writes every property plus the last-used path
 * table, and SetLastUsedPath saves right away. Property setters go through SetProperty, which
 * raises PropertyChanged and also SettingChanged for most settings. Load and Save log their errors
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.License;
using Unity;

namespace Eltador;

public class XmlProjectSettings : ObservableObject, IProjectSettings, INotifyPropertyChanged
{
	private readonly string _fileName;

	private readonly IFileSystemProvider _fileSystemProvider;

	private readonly ILogger _logger;

	private readonly Dictionary<string, string> _lastUsedPaths;

	private const string LastUsedPathName = "LastUsedPath";

	private const string KeyName = "Key";

	private const string ValueName = "Value";

	/// <summary>
	/// Plain proxy password read from the legacy element; Save writes it back unencrypted only
	/// while it is unchanged, and any new value is written encrypted under the V2 element.
	/// </summary>
	private string _originalUnencryptedProxyPassword;

	private PluginEndpointType _webservicesEndpoint;

	private bool _usageReportingActive = true;

	private bool _isAlphaUser;

	private string _feedbackName;

	private string _feedbackEmail;

	private bool _showFirstStepsWindow = true;

	private bool _surveyAnswered;

	private DateTime _surveySuppressDate = DateTime.MinValue;

	/// <summary>
	/// Debug builds log at Debug level by default, other builds at Info.
	/// </summary>
	private LogLevel _logLevel = ((!BuildMode.IsDebug) ? LogLevel.Info : LogLevel.Debug);

	private bool _suppressCriticalGraphicsDriverWarning;

	private bool _prioritizePreConfigDuringStartup;

	public event EventHandler Saved;

	public event EventHandler<ProjectSettingChangedEventArgs> SettingChanged;

	public WebProxySettings WebProxySettings { get; protected set; } = new WebProxySettings();

		/// <summary>
		/// This is an auto-property, so changes raise no events, but Save and Load still persist
		/// it.
		/// </summary>
		public bool IsDeveloper { get; set; }

		public PluginEndpointType WebservicesEndpoint
	{
		get
		{
			return _webservicesEndpoint;
		}
		set
		{
			this.SetProperty(ref _webservicesEndpoint, value, "WebservicesEndpoint");
		}
	}

	public bool UsageReportingActive
	{
		get
		{
			return _usageReportingActive;
		}
		// The setter is private, so this value changes only through Load.
		private set
		{
			this.SetProperty(ref _usageReportingActive, value, "UsageReportingActive");
		}
	}

	public bool IsAlphaUser
	{
		get
		{
			return _isAlphaUser;
		}
		set
		{
			this.SetProperty(ref _isAlphaUser, value, "IsAlphaUser");
		}
	}

	/// <summary>
	/// FeedbackName and FeedbackEmail are excluded from SettingChanged in SetProperty.
	/// </summary>
	[UserData]
	public string FeedbackName
	{
		get
		{
			return _feedbackName;
		}
		set
		{
			this.SetProperty(ref _feedbackName, value, "FeedbackName");
		}
	}

	[UserData]
	public string FeedbackEmail
	{
		get
		{
			return _feedbackEmail;
		}
		set
		{
			this.SetProperty(ref _feedbackEmail, value, "FeedbackEmail");
		}
	}

	public bool ShowFirstStepsWindow
	{
		get
		{
			return _showFirstStepsWindow;
		}
		set
		{
			this.SetProperty(ref _showFirstStepsWindow, value, "ShowFirstStepsWindow");
		}
	}

	public bool SurveyAnswered
	{
		get
		{
			return _surveyAnswered;
		}
		set
		{
			this.SetProperty(ref _surveyAnswered, value, "SurveyAnswered");
		}
	}

	public DateTime SurveySuppressDate
	{
		get
		{
			return _surveySuppressDate;
		}
		set
		{
			this.SetProperty(ref _surveySuppressDate, value, "SurveySuppressDate");
		}
	}

	public LogLevel LogLevel
	{
		get
		{
			return _logLevel;
		}
		set
		{
			this.SetProperty(ref _logLevel, value, "LogLevel");
		}
	}

	public bool SuppressCriticalGraphicsDriverWarning
	{
		get
		{
			return _suppressCriticalGraphicsDriverWarning;
		}
		set
		{
			this.SetProperty(ref _suppressCriticalGraphicsDriverWarning, value, "SuppressCriticalGraphicsDriverWarning");
		}
	}

	public bool PrioritizePreConfigDuringStartup
	{
		get
		{
			return _prioritizePreConfigDuringStartup;
		}
		set
		{
			this.SetProperty(ref _prioritizePreConfigDuringStartup, value, "PrioritizePreConfigDuringStartup");
		}
	}

	public XmlProjectSettings(IFileSystemProvider fileSystemProvider, ILogger logger)
	{
		_fileSystemProvider = fileSystemProvider;
		// The file is per user and per machine: LocalApplicationData\Eltador\Eltador.config.
		_fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Eltador", "Eltador.config");
		_logger = logger;
		_lastUsedPaths = new Dictionary<string, string>();
	}

	public string GetLastUsedPath(string key)
	{
		try
		{
			// Returns a stored path only if it still exists as a directory or file; a missing key,
			// a vanished path or a file-system exception all yield null.
			if (_lastUsedPaths.TryGetValue(key, out string value) && (_fileSystemProvider.DirectoryExists(value) || _fileSystemProvider.Exists(value)))
			{
				return value;
			}
		}
		catch
		{
		}
		return null;
	}

	public void SetLastUsedPath(string key, string path)
	{
		// A blank path removes the key rather than storing it.
		if (string.IsNullOrWhiteSpace(path))
		{
			_lastUsedPaths.Remove(key);
		}
		else
		{
			_lastUsedPaths[key] = path;
		}
		// Each change is written to disk at once.
		Save();
	}

	public void Save()
	{
		try
		{
			using StringWriter stringWriter = new StringWriter();
			XDocument xDocument = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
			xDocument.Add(new XElement("ProjectSettings"));
			XElement xEl = xDocument.Root;
			xEl.Add(new XElement("LicUseSystemProxy", WebProxySettings.UseSystemProxy));
			xEl.Add(new XElement("LicProxyUrl", WebProxySettings.Url));
			xEl.Add(new XElement("LicProxyPort", WebProxySettings.Port));
			xEl.Add(new XElement("LicProxyUsername", WebProxySettings.Username));
			// An empty password writes neither password element.
			if (!string.IsNullOrEmpty(WebProxySettings.Password))
			{
				if (WebProxySettings.Password == _originalUnencryptedProxyPassword)
				{
					xEl.Add(new XElement("LicProxyPassword", WebProxySettings.Password));
				}
				else
				{
					xEl.Add(new XElement("LicProxyPasswordV2", LowSecurityStringEncryptor.Encrypt(WebProxySettings.Password)));
				}
			}
			xEl.Add(new XElement("WebservicesEndpoint", ConvertEndpointTypeToString(WebservicesEndpoint)));
			xEl.Add(new XElement("UsageReportingActive", UsageReportingActive));
			xEl.Add(new XElement("IsAlphaUser", IsAlphaUser));
			xEl.Add(new XElement("IsDeveloper", IsDeveloper));
			xEl.Add(new XElement("FeedbackName", FeedbackName));
			xEl.Add(new XElement("FeedbackEmail", FeedbackEmail));
			xEl.Add(new XElement("ShowFirstStepsWindow", ShowFirstStepsWindow));
			xEl.Add(new XElement("SurveyAnswered", SurveyAnswered));
			xEl.Add(new XElement("SurveySuppressDate", SurveySuppressDate));
			xEl.Add(new XElement("LogLevel", LogLevel));
			xEl.Add(new XElement("SuppressCriticalGraphicsDriverWarning", SuppressCriticalGraphicsDriverWarning));
			xEl.Add(new XElement("PrioritizePreConfigDuringStartup", PrioritizePreConfigDuringStartup));
			// Each last-used path becomes a LastUsedPath element with Key and Value attributes.
			xEl.Add(_lastUsedPaths.Select(ToPathElement).ToArray());
			xDocument.Save(stringWriter);
			// Creates the settings folder first, because it may not exist on first run.
			_fileSystemProvider.CreateDirectory(Path.GetDirectoryName(_fileName));
			_fileSystemProvider.WriteAllText(_fileName, stringWriter.ToString());
		}
		catch (Exception exception)
		{
			LoggerExtensionMethods.LogException(_logger, exception, "Error saving project settings", LogLevel.Error);
		}
		// Saved is raised even when writing failed and the error was only logged.
		this.Saved?.Invoke(this, EventArgs.Empty);
	}

	private static XElement ToPathElement(KeyValuePair<string, string> kvp)
	{
		XElement xElement = new XElement(LastUsedPathName);
		xElement.SetAttributeValue(KeyName, kvp.Key);
		xElement.SetAttributeValue(ValueName, kvp.Value);
		return xElement;
	}

	/// <summary>
	/// Unity calls this after construction, so the settings are loaded before the instance is
	/// handed out.
	/// </summary>
	[InjectionMethod]
	public void Load()
	{
		try
		{
			// A missing file leaves every field at its default value.
			if (!_fileSystemProvider.Exists(_fileName))
			{
				return;
			}
			XElement root = XDocument.Parse(_fileSystemProvider.ReadAllText(_fileName)).Root;
			if (root == null)
			{
				return;
			}
			// A cast to a nullable type gives null for a missing element, so ?? keeps the current
			// value.
			WebProxySettings.UseSystemProxy = (bool?)root.Element("LicUseSystemProxy") ?? WebProxySettings.UseSystemProxy;
			// Unlike the flags, Url and Username become null when their elements are missing.
			WebProxySettings.Url = (string)root.Element("LicProxyUrl");
			// The port is read as an int and narrowed to short.
			WebProxySettings.Port = ((short?)(int?)root.Element("LicProxyPort")) ?? WebProxySettings.Port;
			WebProxySettings.Username = (string)root.Element("LicProxyUsername");
			string text = (string)root.Element("LicProxyPassword");
			string text2 = (string)root.Element("LicProxyPasswordV2");
			// The encrypted V2 element wins; if decryption fails, the error is logged and the
			// legacy plain value, possibly null, is used.
			if (!string.IsNullOrEmpty(text2))
			{
				try
				{
					text = LowSecurityStringEncryptor.Decrypt(text2);
				}
				catch (Exception exception)
				{
					LoggerExtensionMethods.LogException(_logger, exception, "Failed to decrypt proxy password", LogLevel.Error);
				}
			}
			else
			{
				// The original plain password is recorded only when no V2 element exists, so Save
				// can tell whether it was changed.
				_originalUnencryptedProxyPassword = text;
			}
			WebProxySettings.Password = text;
			string endpoint = (string)root.Element("WebservicesEndpoint");
			// A missing or unknown endpoint string falls back to Production.
			WebservicesEndpoint = ConvertStringToEndpointType(endpoint);
			UsageReportingActive = (bool?)root.Element("UsageReportingActive") ?? UsageReportingActive;
			IsAlphaUser = (bool?)root.Element("IsAlphaUser") ?? IsAlphaUser;
			IsDeveloper = (bool?)root.Element("IsDeveloper") ?? IsDeveloper;
			// A missing FeedbackName becomes an empty string, while a missing FeedbackEmail stays
			// null.
			FeedbackName = (string)root.Element("FeedbackName") ?? "";
			FeedbackEmail = (string)root.Element("FeedbackEmail");
			ShowFirstStepsWindow = (bool?)root.Element("ShowFirstStepsWindow") ?? ShowFirstStepsWindow;
			SurveyAnswered = (bool?)root.Element("SurveyAnswered") ?? SurveyAnswered;
			SurveySuppressDate = (DateTime?)root.Element("SurveySuppressDate") ?? SurveySuppressDate;
			// An unparsable or missing LogLevel keeps the current level.
			if (Enum.TryParse<LogLevel>(root.Element("LogLevel")?.Value, out var logLevel))
			{
				LogLevel = logLevel;
			}
			SuppressCriticalGraphicsDriverWarning = (bool?)root.Element("SuppressCriticalGraphicsDriverWarning") ?? SuppressCriticalGraphicsDriverWarning;
			PrioritizePreConfigDuringStartup = (bool?)root.Element("PrioritizePreConfigDuringStartup") ?? PrioritizePreConfigDuringStartup;
			// Clears the table so that keys absent from the file do not survive a reload.
			_lastUsedPaths.Clear();
			// Maps the old single-purpose folder elements onto keys; LastUsedPath elements read
			// afterwards override them.
			XElement lastSoundFileFolder = root.Element("LastSoundFileFolder");
			if (lastSoundFileFolder != null)
			{
				_lastUsedPaths["SoundFileSelector"] = lastSoundFileFolder.Value;
			}
			XElement lastVideoSaveFolder = root.Element("LastVideoSaveFolder");
			if (lastVideoSaveFolder != null)
			{
				_lastUsedPaths["VideoExporter"] = lastVideoSaveFolder.Value;
			}
			XElement[] lastUsedPathElements = root.Elements(LastUsedPathName).ToArray();
			foreach (XElement lastUsedPathElement in lastUsedPathElements)
			{
				// A LastUsedPath element without Key or Value throws here; the outer catch logs
				// it, and later elements stay unread.
				string key = lastUsedPathElement.Attribute(KeyName).Value;
				// Maps the old key name onto VideoExporter, so both names share one entry.
				if (key == "VideoExportCommand")
				{
					key = "VideoExporter";
				}
				_lastUsedPaths[key] = lastUsedPathElement.Attribute(ValueName).Value;
			}
		}
		catch (Exception exception)
		{
			LoggerExtensionMethods.LogException(_logger, exception, "Error loading project settings", LogLevel.Error);
		}
	}

	protected bool SetProperty<T>(ref T propertyVariable, T value, [CallerMemberName] string propertyName = null)
	{
		// Events fire only when the base reports that the value actually changed.
		if (base.SetProperty(ref propertyVariable, value, propertyName))
		{
			// These three settings raise only PropertyChanged, not SettingChanged.
			if (propertyName != "WebservicesEndpoint" && propertyName != "FeedbackName" && propertyName != "FeedbackEmail")
			{
				this.SettingChanged?.Invoke(this, new ProjectSettingChangedEventArgs(propertyName, value));
			}
			return true;
		}
		return false;
	}

	private string ConvertEndpointTypeToString(PluginEndpointType type)
	{
		// An unmapped endpoint is saved as an empty string, which Load reads back as Production.
		return type switch
		{
			PluginEndpointType.Production => "PRODUCTION", 
			PluginEndpointType.Local => "LOCAL", 
			PluginEndpointType.Sandbox => "SANDBOX", 
			_ => "", 
		};
	}

	private PluginEndpointType ConvertStringToEndpointType(string type)
	{
		PluginEndpointType result = type switch
		{
			"PRODUCTION" => PluginEndpointType.Production, 
			"LOCAL" => PluginEndpointType.Local, 
			"SANDBOX" => PluginEndpointType.Sandbox, 
			_ => PluginEndpointType.Production, 
		};
		return result;
	}
}
