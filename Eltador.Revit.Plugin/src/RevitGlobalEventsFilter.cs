/*
 * Decides whether a first-chance exception passes a filter. On the thread that created the filter,
 * it returns true unless Application is set and Revit reports this add-in's fixed id as the active
 * add-in. On any other thread it always returns false.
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
        /// <summary>
        /// Captured at construction, so the instance must be created on the thread that should
        /// count as the main one.
        /// </summary>
        private readonly Thread _mainThread = Thread.CurrentThread;
        private readonly Guid _eltadorAddInId = Guid.Parse("d2bf4759-52b7-4d10-a0dc-e6b8a2f250b3");
        
        public UIControlledApplication? Application { get; set; }

        public bool FilterFirstChanceException(Exception exception, StackTrace stackTrace)
        {
            if (Thread.CurrentThread == _mainThread)
            {
                // An unset Application, a null ActiveAddInId and a different add-in id all lead to
                // true.
                if (Application is null || Application.ActiveAddInId?.GetGUID() is not { } guid || guid != _eltadorAddInId)
                    return true;
            }
            
            return false;
        }
    }
}
