using System;
using System.Xml.Serialization;

namespace Eltador.Collaboration.Bcf.Dto
{
    /// <summary>
    /// Root of a topic's markup.bcf (BCF 2.1 markup.xsd): the topic, its comments and viewpoints.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class Markup
    {
        public Topic Topic { get; set; }

        [XmlElement("Comment")]
        public Comment[] Comment { get; set; }

        [XmlElement("Viewpoints")]
        public ViewPoint[] Viewpoints { get; set; }
    }
}
