using System;
using System.Collections.Generic;

namespace Eltador.EltadorSettings
{
    /// <summary>
    /// Service to update engine settings when any global settings have changed.
    /// </summary>
    public interface IRendererSettingsUpdater
    {
        /// <summary>
        /// Apply setting to engine.
        /// </summary>
        /// <param name="settingGroup">Types of UserSettings to apply.</param>
        void ApplySettings(ISet<Type> settingGroup);
    }
}
