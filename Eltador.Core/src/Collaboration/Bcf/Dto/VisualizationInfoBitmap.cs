using System;
using System.Xml.Serialization;

namespace Eltador.Collaboration.Bcf.Dto
{
    /// <summary>
    /// A bitmap placed in the scene of viewpoint.bcfv: the file it references and where it lies.
    /// </summary>
    [Serializable]
    public class VisualizationInfoBitmap
    {
        public string Reference { get; set; }

        public Point Location { get; set; }
    }
}
