using System.Collections.Generic;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    /// <summary>
    /// The renderer errors the user chose to always ignore in this session, by error type and
    /// message.
    /// </summary>
    public class ErrorHandlerConfiguration : IErrorHandlerConfiguration
    {
        private static readonly HashSet<(ErrorStateType Error, string Message)> IgnoredErrors = new();

        public bool IsIgnored(ErrorStateType error, string message)
        {
            lock (IgnoredErrors)
            {
                return IgnoredErrors.Contains((error, message));
            }
        }

        public void AlwaysIgnore(ErrorStateType error, string message)
        {
            lock (IgnoredErrors)
            {
                IgnoredErrors.Add((error, message));
            }
        }
    }
}
