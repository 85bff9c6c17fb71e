using System;
using System.Xml.Serialization;

namespace Eltador.Collaboration.Bcf.Dto
{
    /// <summary>
    /// Root of project.bcfp (BCF 2.1 project.xsd): the project and the name of the extension schema.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class ProjectExtension
    {
        public Project Project { get; set; }

        public string ExtensionSchema { get; set; }
    }
}
