/*
 * Declares one tray-balloon display call; waitClose defaults to false and the three Action
 * callbacks default to null, so callers may leave them out.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Eltador.Gui
{
    public interface IBalloonService
    {
        void DisplayToolTip(
            string title,
            string text,
            Icon trayIcon,
            ToolTipIcon balloonIcon,
            TimeSpan displayTime,
            bool waitClose = false,
            Action onBalloonTipClicked = null,
            Action onClicked = null,
            Action onClosed = null
        );
    }
}
