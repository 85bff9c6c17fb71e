using System;

namespace Eltador.Gui.Settings
{
    /// <summary>
    /// A conflict of one setting: the preset's value does not fit this product or host.
    /// </summary>
    public interface ISettingIncompatibility : ISettingsApplicationConflict
    {
        /// <summary>
        /// The setting's type.
        /// </summary>
        Type Setting { get; }
    }
}
