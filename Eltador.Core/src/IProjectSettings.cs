using Eltador.EltadorSettings;
using Eltador.License;
using System;
using System.ComponentModel;

namespace Eltador
{
	/// <summary>
	/// Defines an application's (per user) project settings interface allowing to save and restore project related settings.
	/// </summary>
	public interface IProjectSettings : INotifyPropertyChanged
	{
		/// <summary>
		/// Gets the object holding the configurable web proxy settings.
		/// </summary>
		WebProxySettings WebProxySettings { get; }

		/// <summary>
		/// Gets or sets the web services endpoint.
		/// </summary>
		/// <remarks>
		/// Changes to this setting are only applied after a CMS (Eltador) restart.
		/// </remarks>
		PluginEndpointType WebservicesEndpoint { get; set; }

		/// <summary>
		/// Gets a Flag for Settings.SendPersonalizedUsageData.
		/// </summary>
		[Obsolete("Use Setting.SendPersonalizedUsageData instead. This property can be removed from Eltador 3.2 or later")]
		bool UsageReportingActive { get; }

        /// <summary>
        /// Gets or sets a flag determining if the current user is an alpha user.
        /// </summary>
        bool IsAlphaUser { get; set; }

		/// <summary>
		/// Gets or sets the feedback name.
		/// </summary>
		string FeedbackName { get; set; }

		/// <summary>
		/// Gets or sets the feedback email.
		/// </summary>
		string FeedbackEmail { get; set; }

		/// <summary>
		/// Gets a flag determining if the current user is a Eltador developer.
		/// </summary>
		bool IsDeveloper { get; }

		/// <summary>
		/// Gets or sets a flag determining whether any config file exists while loading.
		/// </summary>
		bool PrioritizePreConfigDuringStartup { get; set; }

		/// <summary>
		/// Gets or sets a flag that determines whether a warning should be displayed if the user's graphics driver is on the <see cref="DriverVersions.CriticalInvalidDrivers"/> list.
		/// </summary>
		bool SuppressCriticalGraphicsDriverWarning { get; set; }

		/// <summary>
		/// Gets or sets a flag that determines whether the FirstSteps window will be opened after loading a file.
		/// </summary>
		bool ShowFirstStepsWindow { get; set; }

		/// <summary>
		/// Gets or sets a flag determining whether the user has responded to or suppressed the survey dialog.
		/// </summary>
		bool SurveyAnswered { get; set; }

		/// <summary>
		/// Gets or sets the date which the user has requested to suppress the survey until.
		/// </summary>
		DateTime SurveySuppressDate { get; set; }

		/// <summary>
		/// Gets or sets the logging level used by the application.
		/// </summary>
		LogLevel LogLevel { get; set; }

		/// <summary>
		/// Retrieves the last used path for a given key.
		/// </summary>
		/// <remarks>
		/// If there has not been a path saved with the same key since the start of running eltador, this returns
		/// null. The settings are backed by a dictionary, so if there are multiple proxies using the same key, all of
		/// them get the same path returned.
		/// It is recommended to use static keys, so to be able to retrieve it across instance of IProjectSettings.
		/// </remarks>
		/// <param name="key">The key associated with the last used path to retrieve.</param>
		/// <returns>The last path saved with this key.</returns>
		string GetLastUsedPath(string key);

		/// <summary>
		/// Sets a path associated with a specific key.
		/// </summary>
		/// <remarks>
		/// When a path is saved with an existing key this overwrites the previously saved path.
		/// The settings are backed by a dictionary, so if there are multiple proxies using the same key, all the
		/// paths get overwritten.
		/// It is recommended to use static keys, so to be able to retrieve it across instance of IProjectSettings.
		/// </remarks>
		/// <param name="key">The key used to associate the path with.</param>
		/// <param name="path">The path to save.</param>
		void SetLastUsedPath(string key, string path);

		/// <summary>
		/// Saves all data to persistent storage.
		/// </summary>
		void Save();

		/// <summary>
		/// An event that indicates that the settings have been saved.
		/// </summary>
		event EventHandler Saved;

		/// <summary>
		/// Raised per changed setting, separately from Saved, which fires only after Save writes to
		/// persistent storage. Subscribers that need the stored state should listen to Saved rather
		/// than this event, because a change reported here may not yet be persisted.
		/// </summary>
		event EventHandler<ProjectSettingChangedEventArgs> SettingChanged;
	}
}
