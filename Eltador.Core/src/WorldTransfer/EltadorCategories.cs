/*
 * XML shape of the Eltador categories file. Each EltadorCategory names a category, lists its model
 * files as repeated ModelFile elements and names other categories as Subcategory elements, which
 * RpcParser folds into the parent's model list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Eltador.WorldTransfer
{
    [XmlRoot("EltadorCategories")]
    public class EltadorCategories
    {
        [XmlElement("EltadorCategory")]
        public List<EltadorModelCategory> EltadorModels { get; set; }
    }

    public class EltadorModelCategory
    {
        [XmlAttribute("Category")]
        public string Category { get; set; }

        [XmlElement("ModelFile")]
        public List<string> ModelFiles { get; set; }

        [XmlElement("Subcategory")]
        public List<string> Subcategories { get; set; }
    }
}
