/*
 * XML shape of the category mappings file that RpcParser reads: a CategoryMappings root holds
 * CategoryMapping elements, and each one maps a category name to a model file name plus a fit flag
 * and a rotation flag, all given as attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Eltador.WorldTransfer
{
    [XmlRoot("CategoryMappings")]
    public class CategoryMappingsList
    {
        [XmlElement("CategoryMapping")]
        public List<CategoryMapping> Mappings { get; set; }
    }

    public class CategoryMapping
    {
        [XmlAttribute("Category")]
        public string Category { get; set; }

        [XmlAttribute("Modelfilename")]
        public string Modelfilename { get; set; }

        /// <summary>
        /// An omitted boolean attribute leaves the flag false.
        /// </summary>
        [XmlAttribute("FitAabb")]
        public bool FitAabb { get; set; }

        [XmlAttribute("RandomRotation")]
        public bool RandomRotation { get; set; }
    }
}
