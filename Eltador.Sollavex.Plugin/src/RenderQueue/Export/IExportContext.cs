using System.Threading.Tasks;

using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.RenderQueue.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue.Export {
  /// <summary>
  /// Exposes data of last exports and hosts the state engine to run full exports and exports on hierarchy changes.
  /// </summary>
  public interface IExportContext
  {
    /// <summary>
    /// Both timers must be set up before transactions can wait on them.
    /// </summary>
    void StartWatchDog();
    void EnableIdleTimeout();

    /// <summary>
    /// Completes with the data pair from the last committed transaction.
    /// </summary>
    Task<(ExportedData oldData, ExportedData newData)> WaitAsync();

    /// <summary>
    /// Each step returns false when the transaction cannot advance; commit needs a started
    /// transaction with the same metadata.
    /// </summary>
    bool TryStartTransaction(EventMetadata metadata);

    bool TryProgressTransaction(EventMetadata metadata);

    bool TryCommitTransaction(EventMetadata metadata, ExportedData oldData, ExportedData newData);
  }
}
