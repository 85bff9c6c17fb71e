using System;
using System.Xml.Serialization;

namespace Eltador.Collaboration.Bcf.Dto
{
    /// <summary>
    /// A viewpoint reference of markup.bcf: the names of the viewpoint and snapshot files of a topic.
    /// </summary>
    [Serializable]
    public class ViewPoint
    {
        public string Viewpoint { get; set; }

        public string Snapshot { get; set; }

        [XmlAttribute]
        public string Guid { get; set; }
    }
}
