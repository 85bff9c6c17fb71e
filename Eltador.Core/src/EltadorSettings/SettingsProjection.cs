/*
 * Pairs a SettingsData with the set of setting types it owns; SettingsSerializer writes only owned
 * types, and a new instance starts with both empty.
 */
using System;
using System.Collections.Generic;

namespace Eltador.EltadorSettings
{
    public class SettingsProjection
    {
        public SettingsData SettingsData { get; set; }
        public ISet<Type> OwnedValues { get; set; }

        public SettingsProjection()
        {
            SettingsData = new SettingsData();
            OwnedValues = new HashSet<Type>();
        }
    }
}
