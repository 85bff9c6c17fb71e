/*
 * Implements IAdditionalSettingsProvider with no extra tabs: CreateTabItems ignores its parent and
 * returns an empty array.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Eltador.Gui.Settings
{
    public class DummyAdditionalSettingsProvider : IAdditionalSettingsProvider
    {
        public ICollection<TabItem> CreateTabItems(TabControl parent) => new TabItem[0];
    }
}
