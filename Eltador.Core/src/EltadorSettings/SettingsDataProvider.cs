namespace Eltador.EltadorSettings
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using global::Eltador.FileSystem;
    using global::Eltador.Logging;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Provider for <see cref="ISettingsDataProvider"/>.
    /// </summary>
    public class SettingsDataProvider : ISettingsDataProvider
    {
        /// <summary>
        /// The default settings file name.
        /// </summary>
        public const string DefaultSettingsFileName = "settings.json";

        private readonly IFileSystemProvider fileSystemProvider;
        private readonly string userSettingsFile;
        private readonly ILogger logger;
        private readonly SettingsSerializer settingsSerializer;

        /// <summary>
        /// Non-null only while a batch load is running. During that time single-setting
        /// notifications are suppressed, and the batch raises one event when it is disposed.
        /// </summary>
        private SettingsBatchOperation currentSettingsOperation;
        private ObservableSettingsData currentSettingsData;

        /// <summary>
        /// Event that is called whenever a setting has changed. 
        /// </summary>
        public event EventHandler<SettingsChangedEventArgs> SettingsDataChanged;

        /// <summary>
        /// Gets observable object that holds the current <see cref="SettingsData"/> of the <see cref="SettingsDataProvider"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">If <see cref="InitializeSettings"/> has not been called.</exception>
        public ObservableSettingsData CurrentSettingsData
        {
            get
            {
                // Throws until InitializeSettings has run, so every member that uses this property
                // needs initialization first.
                return this.currentSettingsData ?? throw new InvalidOperationException("The current VisualSettingsManager instance has not been initialized yet.");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsDataProvider"/> class. 
        /// </summary>
        /// <param name="settingsSerializer">A <see cref="SettingsSerializer"/> instance.</param>
        /// <param name="fileSystemProvider">A <see cref="IFileSystemProvider"/> instance.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="settingsDirectory">The <see cref="Settings"/> directory.</param>
        public SettingsDataProvider(SettingsSerializer settingsSerializer, IFileSystemProvider fileSystemProvider, ILogger logger, string settingsDirectory)
        {
            this.fileSystemProvider = fileSystemProvider;
            this.logger = logger;
            this.userSettingsFile = Path.Combine(settingsDirectory, DefaultSettingsFileName);
            this.settingsSerializer = settingsSerializer;
        }

        /// <summary>
        /// Initialises the settings.
        /// </summary>
        /// <remarks>Must be called before a call to <see cref="CurrentSettingsData"/>.</remarks>
        /// <exception cref="InvalidOperationException">Thrown is settings are already initialised</exception>
        public void InitializeSettings()
        {
            // Initialization may run only once. A second call would attach the change handler
            // again and replace data that listeners already hold.
            if (this.currentSettingsData != null)
            {
                throw new InvalidOperationException("Already initialised");
            }

            // The projection has one layer, the user profile file. A missing or unreadable file
            // gives empty settings here.
            var initialSettingsProjection = SettingsProjector.CreateProjectionFromLayers(new[] { this.RetrieveUserProfileSettings() });
            this.currentSettingsData = new ObservableSettingsData(initialSettingsProjection);
            // The handler is attached through the property after the field is assigned, so the
            // property's null check has already passed.
            this.CurrentSettingsData.SettingChanged += this.CurrentSettingsData_OnSettingChanged;
        }

        private void CurrentSettingsData_OnSettingChanged(object sender, SettingChangedEventArgs e)
        {
            // Inside a batch, the single change is dropped. The batch event, raised on dispose,
            // already lists this type.
            if (this.currentSettingsOperation == null)
            {
                this.SettingsDataChanged?.Invoke(this, new SettingsChangedEventArgs(SettingsChangeType.User, new[] { e.SettingType }));
            }
        }

        /// <summary>
        /// Loads the settings from the user profile.
        /// </summary>
        public SettingsData RetrieveUserProfileSettings()
        {
            // A missing file is a normal first-run case, so it gives empty settings and is not
            // logged.
            if (!this.fileSystemProvider.Exists(this.userSettingsFile))
            {
                return new SettingsData();
            }

            try
            {
                var contents = this.fileSystemProvider.ReadAllText(this.userSettingsFile);
                return this.settingsSerializer.Deserialize(contents);
            }
            catch (Exception exception)
            {
                // Any read or parse error is logged and treated as empty settings, so a broken
                // file never stops initialization or saving.
                this.logger.LogException(exception, "Unable to load settings file: " + this.userSettingsFile);
                return new SettingsData();
            }
        }

        /// <summary>
        /// Load the default settings for the given <paramref name="settingsScope"/>.
        /// </summary>
        /// <param name="settingsScope">Specific types whose changes are allowed.</param>
        public void LoadDefaults(ISet<Type> settingsScope)
        {
            // Load empty settings
            this.LoadSettings(SettingsChangeType.User, new SettingsData(), settingsScope);
        }

        /// <summary>
        /// Loads the given settings for the given <paramref name="settingsScope"/>.
        /// </summary>
        /// <param name="changeType">The origin of the settings load (controls whether changes need to be saved - or not).</param>
        /// <param name="settings">The settings to load.</param>
        /// <param name="settingsScope">Specific types whose changes are allowed.</param>
        public void LoadSettings(SettingsChangeType changeType, SettingsData settings, ISet<Type> settingsScope = null)
        {
            var newTopProjection = SettingsProjector.CreateProjectionFromLayers(new[] { settings });
            var newSettings = newTopProjection.SettingsData;

            var currentSettings = CurrentSettingsData.GetSettingsProjection().SettingsData;

            var changedSettings = this.GetChangedSettingsTypes(currentSettings, newSettings, settingsScope);

            // Nothing is applied and no event is raised when no type in scope differs.
            if (changedSettings.Any())
            {
                // The batch marker is set before the projection is applied, and it raises the
                // single batch event on dispose, after the values are in place.
                using (new SettingsBatchOperation(this, new SettingsChangedEventArgs(changeType, changedSettings)))
                {
                    // Only types in settingsScope are applied. When the scope is null, it is
                    // passed on as null.
                    this.CurrentSettingsData.SetSettingsProjection(newTopProjection, settingsScope);
                }
            }
        }

        private ICollection<Type> GetChangedSettingsTypes(SettingsData currentSettings, SettingsData newSettings, ISet<Type> settingsScope)
        {
            // A type missing from one side is compared as a newly created default instance of that
            // type. For example, if the current value equals the default and the type is absent
            // from the new data, it counts as unchanged.
            bool HasEqualValue(Type type)
            {
                if (currentSettings.AllData.TryGetValue(type, out var currentValue))
                {
                    if (!newSettings.AllData.TryGetValue(type, out var newValue))
                    {
                        // This needs the setting type to have a public parameterless constructor.
                        newValue = (ISingleValueObject)Activator.CreateInstance(type);
                    }

                    return Equals(currentValue, newValue);
                }
                else
                {
                    if (newSettings.AllData.TryGetValue(type, out var newValue))
                    {
                        currentValue = (ISingleValueObject)Activator.CreateInstance(type);
                        return Equals(currentValue, newValue);
                    }

                    // A type present on neither side has not changed.
                    return true;
                }
            }

            var changedTypes = new HashSet<Type>();

            // With no scope, every type from either side is checked. The local set is only for
            // this comparison; the caller's null still reaches SetSettingsProjection.
            if (settingsScope == null)
            {
                settingsScope = new HashSet<Type>(currentSettings.AllData.Keys.Concat(newSettings.AllData.Keys));
            }

            foreach (var type in settingsScope)
            {
                if (!HasEqualValue(type))
                {
                    changedTypes.Add(type);
                }
            }

            return changedTypes;
        }

        /// <summary>
        /// Saves current general settings to the user profile.
        /// </summary>
        public void SaveGeneralSettings()
        {
            // Order matters: the file comes first and the current General values come second, so
            // the later loop lets current values win. Types in the file outside General are kept
            // as they are.
            var all = new[]
            {
                this.RetrieveUserProfileSettings(),
                this.CurrentSettingsData.GetSettingsProjection(SettingsGroups.General).SettingsData,
            };
            var newUserSettingsData = new Dictionary<Type, ISingleValueObject>();
            foreach (var pair in all.SelectMany(sd => sd.AllData))
            {
                // The indexer overwrites instead of throwing on a duplicate key, so the second
                // source replaces the first.
                newUserSettingsData[pair.Key] = pair.Value;
            }

            var json = this.settingsSerializer.SerializeToJsonObject(newUserSettingsData);
            this.TrySaveSettingsToUserProfile(json.ToString());
        }

        private void TrySaveSettingsToUserProfile(string serializedSettings)
        {
            try
            {
                // The directory is created first so the first save works when the settings folder
                // does not exist yet.
                this.fileSystemProvider.CreateDirectory(Path.GetDirectoryName(this.userSettingsFile));
                this.fileSystemProvider.WriteAllText(this.userSettingsFile, serializedSettings);
            }
            catch (Exception exception)
            {
                this.logger.LogException(exception, "Unable to save settings to " + this.userSettingsFile);
            }
        }

        /// <summary>
        /// Meant for use in a using block. Dispose clears the marker before raising the event, so
        /// handlers that change settings get their own single notifications.
        /// </summary>
        private class SettingsBatchOperation : IDisposable
        {
            public SettingsDataProvider Owner { get; }

            public SettingsChangedEventArgs EventArgs { get; }

            public SettingsBatchOperation(SettingsDataProvider owner, SettingsChangedEventArgs eventArgs)
            {
                this.Owner = owner;
                this.EventArgs = eventArgs;
                // Batches do not nest. A second batch would replace this marker, and the first
                // Dispose would clear it.
                this.Owner.currentSettingsOperation = this;
            }

            public void Dispose()
            {
                this.Owner.currentSettingsOperation = null;
                this.Owner.SettingsDataChanged?.Invoke(this.Owner, this.EventArgs);
            }
        }
    }
}
