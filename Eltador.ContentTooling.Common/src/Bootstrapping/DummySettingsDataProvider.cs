/*
 * Implements ISettingsDataProvider without stored settings: CurrentSettingsData is an
 * ObservableSettingsData built once over a new SettingsProjection, while loading, saving and
 * retrieving settings each throw NotSupportedException.
 */
namespace Eltador.ContentTooling.Common.Bootstrapping
{
    using Eltador.EltadorSettings;
    using System;
    using System.Collections.Generic;

    public class DummySettingsDataProvider : ISettingsDataProvider
    {
        /// <inheritdoc />
        public event EventHandler<SettingsChangedEventArgs> SettingsDataChanged
        {
            // Handlers are neither stored nor removed, so subscribers never receive
            // SettingsDataChanged from this provider.
            add
            {

            }
            remove
            {
            }
        }

        public ObservableSettingsData CurrentSettingsData { get; } = new ObservableSettingsData(new SettingsProjection());

        /// <inheritdoc />
        public void LoadDefaults(ISet<Type> settingsScope)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public void LoadSettings(SettingsChangeType changeType, SettingsData settings, ISet<Type> settingsScope = null)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public SettingsData RetrieveUserProfileSettings()
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public void SaveGeneralSettings()
        {
            throw new NotSupportedException();
        }
    }
}
