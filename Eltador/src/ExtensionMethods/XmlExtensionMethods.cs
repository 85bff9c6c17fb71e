using System.Xml;

namespace Eltador.ExtensionMethods {
    /// <summary>
    /// Extension methods for <see cref="XmlElement"/>
    /// </summary>
    public static class XmlExtensionMethods {
        /// <summary>
        /// Sets the attributes of the <see cref="XmlElement"/> with the provided key value pairs
        /// </summary>
        /// <param name="element">Xml Element we want to set attributes from</param>
        /// <param name="attributes">List of Attributes and its values to set</param>
        /// <returns>The element, so we can apply multiple extentions at once</returns>
        public static XmlElement SetAttributes(this XmlElement element, params (string name, string value)[] attributes) {
            // Pairs are applied in order, so if a name appears twice the later value wins, because
            // SetAttribute overwrites. An empty list leaves the element unchanged.
            foreach ((string name, string value) in attributes) {
                element.SetAttribute(name, value);
            }

            // Returns the same element so further calls can be chained.
            return element;
        }
    }
}
