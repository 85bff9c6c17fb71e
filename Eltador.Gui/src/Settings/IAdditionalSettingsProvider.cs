using System.Collections.Generic;
using System.Windows.Controls;

namespace Eltador.Gui.Settings
{
    /// <summary>
    /// Host-specific tabs added to the general settings window.
    /// </summary>
    public interface IAdditionalSettingsProvider
    {
        ICollection<TabItem> CreateTabItems(TabControl parent);
    }
}
