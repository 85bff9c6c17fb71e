/*
 * Exposes an Exported event carrying ExportResult values and an asynchronous export entry point on
 * a RenderingStore.
 */
using System.Threading.Tasks;

namespace MaterialConversion
{
    public class DocumentExporter : RenderingStore
    {
        public event ChangeHandler2<ExportResult> Exported;

        public Task ExportAsync(DocumentId documentId, string outputPath, string fileName)
        {
            return Task.FromResult<int>(0);
        }
    }
}
