/*
 * Decides which first-chance exceptions match the filter. It returns true only for exceptions on
 * the thread that created the filter, and only while Application is unset or the active add-in's
 * GUID differs from the fixed one. A null ActiveAddInId also counts as different.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Autodesk.Revit.UI;
using Eltador.Logging;

namespace Eltador.Revit.Plugin
{
    public class RevitGlobalEventsFilter : IGlobalEventsFilter
    {
        private readonly Thread _mainThread = Thread.CurrentThread;
        private readonly Guid _eltadorAddInId = Guid.Parse("d2bf4759-52b7-4d10-a0dc-e6b8a2f250b3");

        public UIControlledApplication Application { get; set; }

        public bool FilterFirstChanceException(Exception exception, StackTrace stackTrace)
        {
            if (Thread.CurrentThread == _mainThread
                && (Application == null || Application.ActiveAddInId?.GetGUID() != _eltadorAddInId))
            {
                return true;
            }

            return false;
        }
    }
}
