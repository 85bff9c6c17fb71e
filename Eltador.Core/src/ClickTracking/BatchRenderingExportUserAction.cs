using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Eltador.ClickTracking
{
    /// <summary>
    /// A finished batch rendering: the data of each rendered view, as images or as panoramas.
    /// </summary>
    [DataContract]
    public class BatchRenderingExportUserAction : ExportUserAction
    {
        private readonly UserExportTypes _exportType;

        public override UserExportTypes ExportType => _exportType;

        [DataMember]
        public object Data { get; private set; }

        public BatchRenderingExportUserAction(List<BatchRenderingImageData> data)
        {
            _exportType = UserExportTypes.BatchRendering;
            Data = data;
        }

        public BatchRenderingExportUserAction(List<RenderingPanoramaData> data)
        {
            _exportType = UserExportTypes.PanoramaBatchRendering;
            Data = data;
        }
    }
}
