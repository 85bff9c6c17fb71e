// Stand-in for the Revit API (Autodesk.Revit.DB.ExtensibleStorage), the host program's own library: schemas and
// entities that really store the plug-in's data on elements, only the members the Eltador Revit plug-in calls.
namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> Registered = new Dictionary<Guid, Schema>();

        internal Schema(Guid guid, string name, Dictionary<string, Type> fields) { GUID = guid; SchemaName = name; Fields = fields; }

        public Guid GUID { get; }
        public string SchemaName { get; }
        internal Dictionary<string, Type> Fields { get; }

        public static Schema Lookup(Guid guid) { lock (Registered) return Registered.TryGetValue(guid, out var s) ? s : null; }

        internal static Schema Register(Schema schema) { lock (Registered) Registered[schema.GUID] = schema; return schema; }

        public Field GetField(string name) => Fields.ContainsKey(name) ? new Field(name) : null;
    }

    public class Field
    {
        internal Field(string name) { FieldName = name; }
        public string FieldName { get; }
    }

    public class SchemaBuilder
    {
        private readonly Guid _guid;
        private readonly Dictionary<string, Type> _fields = new Dictionary<string, Type>();
        private string _name;

        public SchemaBuilder(Guid guid) { _guid = guid; }

        public SchemaBuilder SetSchemaName(string name) { _name = name; return this; }
        public FieldBuilder AddSimpleField(string name, Type type) { _fields[name] = type; return new FieldBuilder(); }
        public FieldBuilder AddArrayField(string name, Type type) { _fields[name] = typeof(IList<>).MakeGenericType(type); return new FieldBuilder(); }
        public FieldBuilder AddMapField(string name, Type keyType, Type valueType) { _fields[name] = typeof(IDictionary<,>).MakeGenericType(keyType, valueType); return new FieldBuilder(); }
        public Schema Finish() => Schema.Register(new Schema(_guid, _name, _fields));
    }

    public class FieldBuilder
    {
    }

    public class Entity
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Entity() { }

        public Entity(Schema schema) { Schema = schema; }

        public Schema Schema { get; }
        public bool IsValid() => Schema != null;

        /// <summary>
        /// A name that is not in the schema gives default here, unlike Revit, which throws.
        /// </summary>
        public T Get<T>(string fieldName) => _values.TryGetValue(fieldName, out var v) ? (T)v : default;

        public T Get<T>(Field field) => Get<T>(field.FieldName);

        public void Set<T>(string fieldName, T value)
        {
            if (Schema == null || !Schema.Fields.ContainsKey(fieldName)) throw new Exceptions.ArgumentException($"No field {fieldName} in the schema.");
            _values[fieldName] = value;
        }

        public void Set<T>(Field field, T value) => Set(field.FieldName, value);
    }
}
