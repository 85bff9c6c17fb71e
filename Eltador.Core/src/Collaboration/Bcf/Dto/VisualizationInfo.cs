using System;
using System.Xml.Serialization;

namespace Eltador.Collaboration.Bcf.Dto
{
    /// <summary>
    /// Root of viewpoint.bcfv (BCF 2.1 visinfo.xsd): the camera of a topic and its bitmaps.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class VisualizationInfo
    {
        public OrthogonalCamera OrthogonalCamera { get; set; }

        public PerspectiveCamera PerspectiveCamera { get; set; }

        [XmlElement("Bitmap")]
        public VisualizationInfoBitmap[] Bitmap { get; set; }

        [XmlAttribute]
        public string Guid { get; set; }
    }
}
