/*
 * Export action for a single rendered image, reported as the SingleRendering export type and
 * carrying the same RenderingImageData shape used by batch entries.
 */
using System.Runtime.Serialization;

namespace Eltador.ClickTracking
{
    [DataContract]
    public class SingleRenderingExportUserAction : ExportUserAction
    {
        public override UserExportTypes ExportType => UserExportTypes.SingleRendering;

        [DataMember]
        public RenderingImageData Data { get; private set; }
        
        public SingleRenderingExportUserAction(RenderingImageData data)
        {
            Data = data;
        }
    }
}
