/*
 * Export action for a panorama, reported as the Panorama export type and carrying its stereo,
 * resolution and quality settings as RenderingPanoramaData.
 */
using System.Runtime.Serialization;

namespace Eltador.ClickTracking
{
    [DataContract]
    public class PanoramaExportUserAction : ExportUserAction
    {
        public override UserExportTypes ExportType => UserExportTypes.Panorama;

        [DataMember]
        public RenderingPanoramaData Data { get; private set; }
        
        public PanoramaExportUserAction(RenderingPanoramaData data)
        {
            Data = data;
        }
    }
}
