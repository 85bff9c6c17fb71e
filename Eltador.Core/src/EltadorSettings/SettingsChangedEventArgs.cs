namespace Eltador.EltadorSettings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Event arguments with list of changed settings types in case of batch update of settings container.
    /// </summary>
    public class SettingsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets type of the settings change that occurred in the <see cref="ISettingsDataProvider"/>.
        /// </summary>
        public SettingsChangeType ChangeType { get; }

        /// <summary>
        /// Gets list of changed setting types.
        /// </summary>
        public IReadOnlyCollection<Type> ChangedSettings { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsChangedEventArgs"/> class. 
        /// </summary>
        /// <param name="changeType">The <see cref="SettingsChangeType"/> of the settings change.</param>
        /// <param name="changedSettings">A list of changed <see cref="Settings"/> types.</param>
        public SettingsChangedEventArgs(SettingsChangeType changeType, IEnumerable<Type> changedSettings)
        {
            this.ChangeType = changeType;
            // The sequence is copied into an array, so later changes to the caller's collection do
            // not change the event arguments.
            this.ChangedSettings = changedSettings.ToArray();
        }
    }
}
