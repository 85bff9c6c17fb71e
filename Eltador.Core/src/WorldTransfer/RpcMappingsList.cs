/*
 * XML shape of the sample-content RPC mappings file. Each RpcMapping element ties an RPC guid to a
 * category, a name and an optional model file name, and RpcParser keys its exact matches by Guid.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Eltador.WorldTransfer
{
    [XmlRoot("RpcMappings")]
    public class RpcMappingsList
    {
        [XmlElement("RpcMapping")]
        public List<RpcMapping> Mappings { get; set; }
    }

    public class RpcMapping
    {
        [XmlAttribute("Guid")]
        public string Guid { get; set; }

        [XmlAttribute("Category")]
        public string Category { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Modelfilename")]
        public string Modelfilename { get; set; }
    }
}
