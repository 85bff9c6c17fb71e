using System;
using System.Threading.Tasks;
using Eltador.Threading;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// The plug-in's calls that name no dispatch source: they serve the renderer side's requests (the ICad*
    /// members it calls remotely), so they dispatch as <see cref="DispatchSource.External"/>, which also arms
    /// the blocked-API detection while Revit is busy.
    /// </summary>
    public static class RevitCadDispatcherExtensions
    {
        public static Task InvokeAsync(this ICadDispatcher dispatcher, Action action) =>
            dispatcher.InvokeAsync(action, DispatchSource.External);

        public static Task<T> InvokeAsync<T>(this ICadDispatcher dispatcher, Func<T> func) =>
            dispatcher.InvokeAsync(func, DispatchSource.External);

        public static Task InvokeAndFlushAsync(this ICadDispatcher dispatcher, ISynchronizedEventQueue eventQueue, Action action) =>
            dispatcher.InvokeAndFlushAsync(eventQueue, action, DispatchSource.External);

        public static Task<T> InvokeAndFlushAsync<T>(this ICadDispatcher dispatcher, ISynchronizedEventQueue eventQueue, Func<T> func) =>
            dispatcher.InvokeAndFlushAsync(eventQueue, func, DispatchSource.External);
    }
}
