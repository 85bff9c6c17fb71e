using System;
using System.Xml.Serialization;

namespace Eltador.Collaboration.Bcf.Dto
{
    /// <summary>
    /// A comment of markup.bcf; the comment text is the Comment element.
    /// </summary>
    [Serializable]
    public class Comment
    {
        public DateTime Date { get; set; }

        public string Author { get; set; }

        [XmlElement("Comment")]
        public string Comment1 { get; set; }

        public DateTime ModifiedDate { get; set; }

        [XmlIgnore]
        public bool ModifiedDateSpecified { get; set; }

        [XmlAttribute]
        public string Guid { get; set; }
    }
}
