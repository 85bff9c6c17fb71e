namespace Eltador.EltadorSettings
{
    /// <summary>
    /// Extension methods for usage of the <see cref="ICurrentSingleSetting{T}"/>.
    /// </summary>
    public static class SettingExtensionMethods
    {
        /// <summary>
        /// Locks the setting with the given lockState and the provided lockedValue and locks or unlocks it.
        /// </summary>
        /// <param name="settings">The settings instance. </param>
        /// <param name="isLocked">The value the <see cref="ICurrentSingleSetting{T}.IsLocked"/> property should be set to. <see langword="true"/>Locked, <see langword="false"/> Unlocked. </param>
        /// <param name="lockedValue">The value the <see cref="ICurrentSingleSetting{T}.ActiveValue"/> property should be set to . </param>
        /// <typeparam name="T">The type of the setting.</typeparam>
        public static void SetLockedState<T>(this ICurrentSingleSetting<T> settings, bool isLocked, T lockedValue = default)
        {
            // Locking always overwrites the active value, even if the setting was already locked.
            if (isLocked)
            {
                settings.IsLocked = true;
                settings.ActiveValue = lockedValue;
            }
            else
            {
                // Unlocking a setting that is not locked does nothing, so an unlocked active value
                // is never reset by mistake.
                if (settings.IsLocked)
                {
                    // The serialized value is restored before the flag is cleared, so the lock is
                    // still set while the active value changes back.
                    settings.ActiveValue = settings.SerializedValue;
                    settings.IsLocked = false;
                }
            }
        }
    }
}
