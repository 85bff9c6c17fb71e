using System;
using System.Threading.Tasks;

namespace Eltador.Revit.Plugin.Revit
{
    public enum DispatchSource
    {
        /// <summary>
        /// Internal and External let the dispatcher tell UI-triggered calls apart from
        /// event-triggered ones.
        /// </summary>
        Internal, // e.g. for button commands triggered from within Eltador UI
        External, // e.g. for API events
    }

    /// <summary>
    /// An IRevitApiDispatcher provides a mechanism for code that is _not_ running in the
    /// main context of Revit's API to execute code rapidly in that context.
    /// 
    /// Note that Revit's API mandates that code be executed in the main UI thread, and will
    /// e.g. through exceptions about accessing it from other threads; however, if Revit has
    /// been switched into a different mode (task dialog mode) by a task dialog, Revit's API
    /// will allow you to run certain code in task dialog mode using ExecuteExternalCommand
    /// or via external events.
    /// 
    /// An IRevitApiDispatcher provides a mechanism to execute such code without exposing the
    /// main user interface.
    /// </summary>
    public interface IRevitApiDispatcher
    {
        /// <summary>
        /// Executes an action as quickly as possible in a revit API context, from off-thread.
        /// In an ideal world, this would execute said code immediately even if Revit is blocked.
        /// Currently, this executes code only as quickly as Idling events.
        /// </summary>
        /// <param name="action">The action to invoke</param>
        /// <param name="dispatchSource">The source from which the dispatch is requested</param>
        /// <returns></returns>
        Task InvokeAsync(Action action, DispatchSource dispatchSource);

        /// <summary>
        /// Executes a function as quickly as possible in a revit API context, from off-thread.
        /// In an ideal world, this would execute said code immediately even if Revit is blocked.
        /// Currently, this executes code only as quickly as Idling events.
        /// </summary>
        /// <param name="action">The action to invoke</param>
        /// <param name="dispatchSource">The source from which the dispatch is requested</param>
        /// <returns></returns>
        Task<T> InvokeAsync<T>(Func<T> action, DispatchSource dispatchSource);

        // This exists ONLY for emergency purposes. Do not count on this, as this can change from version to version.
        void ExecuteFromApiContext(Func<Task> asyncFunction);
    }
}
