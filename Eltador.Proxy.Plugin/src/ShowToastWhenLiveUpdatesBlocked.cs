/*
 * Shows a toast when the CAD side blocks live updates, by listening to property changes on the
 * live-updates state and to the instance's stop event. The toast is built once in the constructor
 * and reused: opening it for a new block is throttled to once per interval, while a new request
 * opens it at once if updates are still blocked.
 */
using System;
using System.ComponentModel;
using System.IO;
using Eltador.Core.Gui;
using Eltador.IO;
using Eltador.RendererApi;
using Eltador.WorldTransfer;
using ArchicadLoc = Eltador.Localization.Archicad;
using RevitLoc = Eltador.Localization.Revit;

namespace Eltador.Proxy.Plugin
{
    public class ShowToastWhenLiveUpdatesBlocked : Disposable
    {
        public ShowToastWhenLiveUpdatesBlocked(
            ILiveUpdatesState liveUpdatesState,
            IEltadorInstance instance,
            IApplicationDirectories applicationDirectories)
        {
            _liveUpdatesState = liveUpdatesState;

            var resourcePath = Path.Combine(applicationDirectories.RootPath, "Resources", "eltador.ico");
            _toast = new Toast("Eltador - ArchiCAD", ArchicadLoc.LiveUpdatesLost_Body, resourcePath, 5000);

            _liveUpdatesState.PropertyChanged += LiveUpdatesStateOnPropertyChanged;
            instance.EltadorStopped += InstanceOnEltadorStopped;
        }

        private readonly ILiveUpdatesState _liveUpdatesState;
        private readonly Toast _toast;
        /// <summary>
        /// Starts at DateTime's default value, so the first block after construction is always far
        /// enough past it to show the toast.
        /// </summary>
        private DateTime _lastToastTime;
        private static readonly TimeSpan MinToastInterval = TimeSpan.FromMinutes(30);

        private void LiveUpdatesStateOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ILiveUpdatesState.AreLiveUpdatesBlockedByCad):
                {
                    if (_liveUpdatesState.AreLiveUpdatesBlockedByCad)
                    {
                        var utcNow = DateTime.UtcNow;
                        // For example, a toast shown at minute 0 is not shown again for a block at
                        // minute 20, since 20 is not over 30, but is shown for one at minute 31.
                        if (utcNow - _lastToastTime > MinToastInterval)
                        {
                            _toast.IsOpen = true;
                            _lastToastTime = utcNow;
                        }
                    }
                    else
                    {
                        _toast.IsOpen = false;
                    }

                    break;
                }

                // Only open the toast when requested.
                case nameof(ILiveUpdatesState.AreLiveUpdatesRequested):
                {
                    // Unlike the block case, this path skips the interval check, though it still
                    // resets the timer for later blocks.
                    if (_liveUpdatesState.AreLiveUpdatesRequested && _liveUpdatesState.AreLiveUpdatesBlockedByCad)
                    {
                        _toast.IsOpen = true;
                        _lastToastTime = DateTime.UtcNow;
                    }

                    break;
                }
            }
        }

        private void InstanceOnEltadorStopped(object sender, EventArgs e)
        {
            // Make sure Toast is closed when Eltador is no longer running.
            _toast.IsOpen = false;
        }

        protected override void Dispose(bool disposing)
        {
            _toast.Dispose();
        }
    }
}
