/*
 * Shows a tray balloon notification through a Windows Forms NotifyIcon. Setting IsOpen to true
 * makes the icon visible and shows the balloon for DisplayTime, and setting it to false hides the
 * icon. When the balloon is shown or closed, PropertyChanged is raised for IsOpen. Disposing, or
 * finalizing, disposes the icon.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using WinForms = System.Windows.Forms;

namespace Eltador.Core.Gui;

public class Toast : IDisposable, INotifyPropertyChanged
{
    private readonly WinForms::NotifyIcon   _icon;

    public     event   PropertyChangedEventHandler PropertyChanged;


    public TimeSpan DisplayTime { get; }

    public bool IsOpen
    {
        get => _icon.Visible;
        set
        {
            if(value)
            {
                _icon.Visible = true;
                // The timeout is passed in whole milliseconds, so DisplayTime is truncated to an
                // int.
                _icon.ShowBalloonTip((int)DisplayTime.TotalMilliseconds);
            }
            else
            {
                _icon.Visible = false;
            }
        }
    }

    public Toast(string title, string message, string iconPath = null, int displayMilliseconds = 5000)
    {
        // With a path, the icon file is loaded at 16 by 16 pixels; a null path leaves the icon
        // empty.
        _icon = new NotifyIcon
        {
            Icon            = iconPath is null ? null : new System.Drawing.Icon(iconPath, new Size(16,16)),
            BalloonTipTitle = title,
            BalloonTipText  = message
        };

        _icon.BalloonTipClosed += OnIconVisibleChanged;
        _icon.BalloonTipShown  += OnIconVisibleChanged;

        DisplayTime = TimeSpan.FromMilliseconds(displayMilliseconds);
    }

    private void OnIconVisibleChanged(object sender, EventArgs e) => PropertyChanged?.Invoke(this, new(nameof(IsOpen)));

    protected virtual void Dispose(bool disposing)
    {
        // The icon is disposed whether the call comes from Dispose or from the finalizer.
        _icon.Dispose();
    }

    ~Toast()
    {
        // Finalizer do not change this code.  Put cleanup code in the 'Dispose(bool disposing)' method
        Dispose(disposing: false);
    }

    public void Dispose()
    {
        // Do not change this code.  Put cleanup code in the 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
