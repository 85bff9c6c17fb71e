using System;

namespace Eltador.WorldExport.Dump
{
    /// <summary>
    /// Represents a GraphML attribute type consisting of its name and type.
    /// </summary>
    public class GraphAttributeType
    {
        /// <summary>
        /// Gets the id (name) of the attribute type.
        /// </summary>
        /// <value>The id.</value>
        public string Id { get; }

        /// <summary>
        /// Gets the type of the attribute.
        /// </summary>
        /// <value>The type.</value>
        public Type Type { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphAttributeType"/> class.
        /// </summary>
        /// <param name="id">The id (name) of the attribute type.</param>
        /// <param name="type">The type of the attribute.</param>
        public GraphAttributeType(string id, Type type)
        {
            // The type is not checked here. GraphMlSerializer throws ArgumentException when
            // writing a key whose type is not bool, int, long, float, double or string.
            Id = id;
            Type = type;
        }
    }
}
