using System.Threading;
using System.Threading.Tasks;

namespace Eltador.ClickTracking.Client
{
    /// <summary>
    /// Sends batches of recorded user actions.
    /// </summary>
    public interface IClickTrackingClient
    {
        /// <summary>
        /// Sends one report, already serialized as JSON; throws when the service does not take it.
        /// </summary>
        Task SendReportAsync(string json, CancellationToken cancellationToken);
    }
}
