/*
 * Represents a CAD document on the other side as five plain properties. Configure registers a
 * factory with an initialization method id. Its serializer writes the name, the path and three
 * flags, and its deserializer reads them back in the same order to build a new RemoteCadDocument.
 */
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Remote;

namespace Eltador.Cad.Remote;

public class RemoteCadDocument : RemoteProxy<ICadDocument>, ICadDocument
{
    public string Name { get; set; }

    public string Filepath { get; set; }

    /// <summary>
    /// This property is init-only, so outside the type it can only be set in an object initializer
    /// such as the one in the deserializer below.
    /// </summary>
    public bool SupportsEmbeddedData { get; init; }

    public bool IsAccessible { get; set; }

    public bool IsClosed { get; set; }

    public static void Configure(IRemoteLogicConfigurator logic)
    {
        logic.DefineType<ICadDocument, RemoteCadDocument>()
             .Factory(initializationMethodId: MethodIds.Cad_Document_Initialize,
                      serializer: (response, target) =>
                      {
                          // A null name or path is written as an empty string. For example, a
                          // document with no file path arrives with Filepath set to "".
                          response.Write(target.Name ?? string.Empty);
                          response.Write(target.Filepath ?? string.Empty);
                          response.Write(target.SupportsEmbeddedData);
                          response.Write(target.IsAccessible);
                          response.Write(target.IsClosed);
                      },
                      deserializer: response =>
                      {
                          // The reads must follow the order of the serializer's writes: two
                          // strings, then three booleans.
                          string name = response.ReadString();
                          string path = response.ReadString();
                          bool supportsEmbeddedData = response.ReadBoolean();
                          bool isAccessible = response.ReadBoolean();
                          bool isClosed = response.ReadBoolean();
                          // Task.FromResult is used because every read here is synchronous.
                          return Task.FromResult(new RemoteCadDocument
                          {
                              Name = name,
                              Filepath = path,
                              SupportsEmbeddedData = supportsEmbeddedData,
                              IsAccessible = isAccessible,
                              IsClosed = isClosed,
                          });
                      });
    }
}
