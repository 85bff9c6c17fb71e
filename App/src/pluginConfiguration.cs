/*
 * Plain data classes read and written by XmlSerializer: a file of mappings keyed by Guid, a file
 * of per-category model and placement defaults, and a catalog of categories listing model files
 * and subcategories. PlacementSettings holds the same two placement flags plus a label.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace App
{
    public class PlacementSettings
    {
        public bool FitAabb;
        public bool RandomRotation;
        public string DisplayText = "";

        /// <summary>
        /// Returns the label so string conversion shows DisplayText, which starts empty rather than
        /// null.
        /// </summary>
        public override string ToString()
        {
            return DisplayText;
        }
    }

    [XmlRoot("RpcMappings")]
    public class RpcMappingFile
    {
        /// <summary>
        /// Each RpcMapping element sits directly under the root, with no wrapping list element.
        /// </summary>
        [XmlElement("RpcMapping")] public List<RpcMapping> Items;
    }

    public class RpcMapping
    {
        [XmlAttribute("Guid")] public string Guid;
        [XmlAttribute("Category")] public string Category;
        [XmlAttribute("Name")] public string Name;
        [XmlAttribute("Modelfilename")] public string ModelFileName;
    }

    [XmlRoot("CategoryMappings")]
    public class CategoryMappingFile
    {
        [XmlElement("CategoryMapping")] public List<CategoryMapping> Items;
    }

    public class CategoryMapping
    {
        [XmlAttribute("Category")] public string Category;
        [XmlAttribute("Modelfilename")] public string ModelFileName;
        /// <summary>
        /// An absent attribute leaves false; XML booleans accept true, false, 1 or 0.
        /// </summary>
        [XmlAttribute("FitAabb")] public bool FitAabb;
        [XmlAttribute("RandomRotation")] public bool RandomRotation;
    }

    [XmlRoot("EltadorCategories")]
    public class CategoryCatalog
    {
        [XmlElement("EltadorCategory")] public List<EltadorCategory> EltadorCategories;
    }

    public class EltadorCategory
    {
        [XmlAttribute("Category")] public string Category;
        [XmlElement("ModelFile")] public List<string> ModelFiles;
        [XmlElement("Subcategory")] public List<string> Subcategories;
    }
}
