/*
 * Describes a key stroke, made of modifier flags plus a Windows Forms key. It adds press and
 * registration-change events and activate, suppress and deactivate calls.
 */
using System;

using Eltador.EltadorSettings;

namespace Eltador.Hotkeys
{
    public interface IHotKey
    {
        Tuple<ModifierKeys, System.Windows.Forms.Keys> KeyStroke { get; set; }

        event EventHandler KeyPressed;

        event EventHandler RegistrationChanged;

        bool IsActive { get; }

        void Activate();

        void Suppress();

        void Deactivate();
    }
}
