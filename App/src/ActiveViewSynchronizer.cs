/*
 * Copies the tracked 3D view into the view target once at construction and again on any property
 * change of the tracker, but leaves the target untouched while the renderer is running.
 */
using Autodesk.Revit.DB;
using System.ComponentModel;

namespace App
{
    /// <summary>
    /// Passes the tracked view on to the target while the renderer is not running.
    /// </summary>
    public class ActiveViewSynchronizer
    {
        public ActiveViewSynchronizer(ActiveViewTracker source, IApiProvider runner, IViewTarget target)
        {
            source.PropertyChanged += OnSourceChanged;
            Synchronize();

            void OnSourceChanged(object sender, PropertyChangedEventArgs args)
            {
                Synchronize();
            }

            void Synchronize()
            {
                if (runner.IsRunning)
                {
                    return;
                }

                View3D view = source.View;
                // A null view or one that is no longer valid clears the target, so a stale element
                // is never passed on.
                if ((view == null) || !view.IsValidObject)
                {
                    target.CurrentView = null;
                    return;
                }

                target.CurrentView = view;
            }
        }
    }
}
