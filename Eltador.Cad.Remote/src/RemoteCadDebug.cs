/*
 * Remote proxy for the debug service that formats export ids locally with ToString, registered
 * with the remote logic through a factory.
 */
using Eltador.Remote;
using Eltador.Cad.Documents;
using ExportedWorld = Eltador.Cad.ExportedWorld;

namespace Eltador.Cad.Remote
{
  public class RemoteCadDebug : RemoteProxy<ICadDebug>, ICadDebug
  {
    public string FormatExportId (ICadDocument document, ExportedWorld.ExportId id) => id.ToString ();

    public static void Configure (IRemoteLogicConfigurator logic) =>
      logic.DefineType<ICadDebug, RemoteCadDebug> ()
           .Factory ();
  }
}
