/*
 * Turns a WPF Key into the single character it would type under the current keyboard layout and
 * modifier state. It converts the key to a Win32 virtual-key code, maps that to a scan code, and
 * passes both, with a snapshot of the keyboard state, to the user32 ToUnicode function.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace Eltador.Core.Gui
{
    public static class KeyboardKeyHelper
    {
        private const string DLL = "user32.dll";
        /// <summary>
        /// Map type used by default in MapVirtualKey, asking for a virtual-key to scan-code
        /// translation.
        /// </summary>
        private const uint MAPVK_VK_TO_VSC = ( 0x00 );

        [DllImport(DLL)]
        public static extern int ToUnicode(
            uint wVirtKey, uint wScanCode, byte[] lpKeyState,
            [Out, MarshalAs(UnmanagedType.LPWStr)]
            StringBuilder pwszBuff,
            int cchBuff, uint wFlags);

        [DllImport(DLL, SetLastError = true)]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport(DLL)]
        public static extern uint MapVirtualKey(uint uCode, uint uMapType = MAPVK_VK_TO_VSC);

        public static bool TryGetCharFromKey(Key key, out char c)
        {
            c = '\0';
            uint virtualKey = (uint)KeyInterop.VirtualKeyFromKey(key);
            // ToUnicode expects 256 bytes, one for each virtual key; GetKeyboardState fills them
            // so held Shift or other modifiers change the resulting character.
            byte[] keyboardState = new byte[256];
            GetKeyboardState(keyboardState);
            uint scanCode = MapVirtualKey(virtualKey);
            StringBuilder stringBuilder = new StringBuilder(2);

            int result = ToUnicode(
                virtualKey, scanCode,
                keyboardState,
                stringBuilder,
                stringBuilder.Capacity, 0);

            // Only a result of exactly 1 counts as success. A result of 0 (no translation), a
            // negative value (dead key) or 2 or more (several characters) returns false and leaves
            // c as '\0'.
            if (result == 1)
            {
                c = stringBuilder[0];
                return true;
            }
            return false;
        }
    }
}
