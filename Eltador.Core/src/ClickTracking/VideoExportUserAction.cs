/*
 * Export action for a video, reported as the Video export type, recording file size, frame size as
 * a System.Drawing.Size, render quality, bitrate mode and frames per second.
 */
using System.Drawing;
using System.Runtime.Serialization;
using Eltador.BasicTypes;

namespace Eltador.ClickTracking
{
    [DataContract]
    public class VideoExportUserAction : ExportUserAction
    {
        public override UserExportTypes ExportType => UserExportTypes.Video;
        
        [DataMember]
        public long FileSize { get; private set; }
        
        [DataMember]
        public Size Resolution { get; private set; }
        
        [DataMember]
        public RenderQuality Quality { get; private set; }
        
        [DataMember]
        public BitrateMode CompressionQuality { get; private set; }
        
        [DataMember]
        public int Fps { get; private set; }
        
        public VideoExportUserAction(long fileSize, Size resolution, RenderQuality quality, BitrateMode compressionQuality, int fps)
        {
            FileSize = fileSize;
            Resolution = resolution;
            Quality = quality;
            CompressionQuality = compressionQuality;
            // Fps is a plain int stored as given; zero or negative values are not rejected here.
            Fps = fps;
        }
    }
}
