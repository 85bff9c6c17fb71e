/*
 * Holds one node's value for a GraphML attribute. Id names the key it belongs to, and Value may be
 * null.
 */
namespace Eltador.WorldExport.Dump
{
    public class GraphAttributeValue
    {
        public string Id { get; }

        public object Value { get; }

        public GraphAttributeValue(string id, object value)
        {
            Id = id;
            Value = value;
        }
    }
}
