/*
 * Handles work either asynchronously for a Viewport or synchronously for a ChangeRecord, with a
 * settable integer priority.
 */
using Eltador.Sollavex.Plugin.Models;
using System.Threading.Tasks;

namespace MaterialConversion {
    public interface IRequestHandler {
        Task HandleAsync(Viewport viewport);
        void Handle(ChangeRecord record);
        void SetPriority(int priority);
    }
}
