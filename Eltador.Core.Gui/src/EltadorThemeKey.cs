using System;
using System.Windows;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// Serves as a key for a <see cref="ResourceDictionary"/> that may be exchanged dynamically
    /// to change the Eltador look.
    /// </summary>
    internal class EltadorThemeKey : ComponentResourceKey
    {
        /// <summary>
        /// Both keys are scoped to the assembly of Identifier, so lookups resolve in that
        /// assembly's theme resources.
        /// </summary>
        public EltadorThemeKey(Type resourceId) : base(typeof(Eltador.Core.Gui.Identifier), resourceId)
        {
        }

        public EltadorThemeKey(string name) : base(typeof(Eltador.Core.Gui.Identifier), name)
        {
        }
    }
}
