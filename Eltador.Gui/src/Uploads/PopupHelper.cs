using System;
using System.Reflection;
using System.Windows;

namespace Eltador.Gui.Uploads
{
    /// <summary>
    /// Windows set up for left-handed (tablet) use opens popups to the left of their target, where they cover the
    /// uploads list. While a token is held, popups open to the right; disposing the last token restores the
    /// system's choice.
    /// </summary>
    internal static class PopupHelper
    {
        private static readonly FieldInfo MenuDropAlignmentField =
            typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);

        private static int _holders;
        private static bool _systemValue;

        public static IDisposable EnsureRightHandedPopupPlacement()
        {
            if (MenuDropAlignmentField == null)
            {
                return new Token(false);
            }

            if (_holders++ == 0)
            {
                _systemValue = SystemParameters.MenuDropAlignment;
            }
            MenuDropAlignmentField.SetValue(null, false);
            return new Token(true);
        }

        private sealed class Token : IDisposable
        {
            private bool _active;

            public Token(bool active)
            {
                _active = active;
            }

            public void Dispose()
            {
                if (!_active)
                {
                    return;
                }
                _active = false;
                if (--_holders == 0)
                {
                    MenuDropAlignmentField.SetValue(null, _systemValue);
                }
            }
        }
    }
}
