/*
 * Registers with the remote layer how CAD exceptions are written on one side and rebuilt on the
 * other, so an exception raised by the host can be raised again as the same type by the caller.
 * Each registration pairs a serializer for the exception's extra data with a deserializer that
 * reads that data back in the same order. The message and inner exception reach the deserializer
 * separately from that data.
 */
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Remote;

namespace Eltador.Cad.Remote;

public class RemoteCadExceptions {
    public static void Configure(IRemoteLogicConfigurator logic) {
        // Only the document reference is sent, and the exception is rebuilt from that reference
        // alone, without the received message or inner exception.
        logic.RegisterException<DocumentClosedException>(
            serializer: (writer, e) => {
                writer.WriteReference(e.Document);
            },
            deserializer: async (reader, exceptionMessage, innerException) => {
                return new DocumentClosedException(await reader.ReadReferenceAsync<ICadDocument>());
            }
        );
        logic.RegisterException<DocumentInaccessibleException>(
            serializer: (writer, e) => {
                writer.WriteReference(e.Document);
            },
            deserializer: async (reader, exceptionMessage, innerException) => {
                return new DocumentInaccessibleException(await reader.ReadReferenceAsync<ICadDocument>());
            }
        );
        logic.RegisterException<DocumentNotRenderedException>(
            serializer: (writer, e) => {
                writer.WriteReference(e.Document);
            },
            deserializer: async (reader, exceptionMessage, innerException) => {
                return new DocumentNotRenderedException(await reader.ReadReferenceAsync<ICadDocument>());
            }
        );
        
        logic.RegisterException<ObjectInvalidException>(
            serializer: (writer, e) => {
                writer.Write(e.ObjectName);
            },
            deserializer: (reader, exceptionMessage, innerException) => {
                // The object name is the only extra value the serializer wrote, so it is the
                // single read here.
                var objectName = reader.ReadString();
                return Task.FromResult(new ObjectInvalidException(exceptionMessage, objectName));
            }
        );

        // Nothing extra is written, and the exception is rebuilt from the received message and
        // inner exception only.
        logic.RegisterException<EmbeddedData.EmbeddedDataException>(
            serializer: (writer, e) => { },
            deserializer: (reader, exceptionMessage, innerException) =>
                Task.FromResult(new EmbeddedData.EmbeddedDataException(exceptionMessage, innerException))
        );
    }
}
