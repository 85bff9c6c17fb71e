using System;
using System.Xml.Serialization;

namespace Eltador.Collaboration.Bcf.Dto
{
    /// <summary>
    /// The Topic element of markup.bcf. Elements are declared in schema order.
    /// </summary>
    [Serializable]
    public class Topic
    {
        public string Title { get; set; }

        public int Index { get; set; }

        public DateTime CreationDate { get; set; }

        public string CreationAuthor { get; set; }

        public DateTime ModifiedDate { get; set; }

        [XmlIgnore]
        public bool ModifiedDateSpecified { get; set; }

        public string Description { get; set; }

        [XmlAttribute]
        public string Guid { get; set; }

        [XmlAttribute]
        public string TopicStatus { get; set; }
    }
}
