/*
 * Supplies the host-specific tabs for the general settings window: a Revit host gets one tab,
 * headed with the host name and holding RevitSettings, and any other host gets none.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Eltador.Cad;
using Eltador.Gui.Settings;

namespace Eltador.Proxy.Plugin.Gui.Settings
{
    /// <summary>
    /// Adds the host's own tab to the general settings window; only Revit has one.
    /// </summary>
    public class ProxyAdditionalSettingsProvider : IAdditionalSettingsProvider
    {
        private readonly ICadEnvironment _cadEnvironment;

        public ProxyAdditionalSettingsProvider(ICadEnvironment cadEnvironment)
        {
            _cadEnvironment = cadEnvironment;
        }

        public ICollection<TabItem> CreateTabItems(TabControl parent)
        {
            // The comparison is exact and case-sensitive, so a host name that differs only in case
            // gets no tab.
            if (_cadEnvironment.HostName != "Revit")
            {
                return new TabItem[0];
            }

            return new[] { new TabItem { Header = _cadEnvironment.HostName, Content = new RevitSettings() } };
        }
    }
}
