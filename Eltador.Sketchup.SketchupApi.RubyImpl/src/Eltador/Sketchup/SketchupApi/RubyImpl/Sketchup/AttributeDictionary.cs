/*
 * Wraps a Ruby attribute dictionary, turning each member into a call of the matching Ruby method
 * on Value and converting keys and results between RubyValue and string. Keys come back as a
 * string array, and ToString lists every key-value pair inside the base text.
 */
using System.Linq;
using System.Text;
using Eltador.Ruby;
using static Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    class AttributeDictionary : Entity, IAttributeDictionary
    {
        public AttributeDictionary(RubyValue value) : base(value)
        {
        }

        /// <inheritdoc cref="IAttributeDictionary"/>
        public string Name => (string) Do.rb_funcallv(Value, "name");
        
        /// <inheritdoc cref="IAttributeDictionary"/>
        public string this[string key]
        {
            get => (string) Do.rb_funcallv(Value, "[]", (RubyValue) key);
            set => Do.rb_funcallv(Value, "[]=", (RubyValue) key, (RubyValue) value);
        }

        /// <inheritdoc cref="IAttributeDictionary"/>
        public string[] GetKeys()
        {
            // The Ruby keys array arrives as RubyValue[], and each element is converted to a .NET
            // string one at a time.
            var rubyKeys = (RubyValue[]) Do.rb_funcallv(Value, "keys");
            var keys = new string[rubyKeys.Length];
            for (var i = 0; i < rubyKeys.Length; i++)
            {
                keys[i] = (string) rubyKeys[i];
            }

            return keys;
        }

        /// <inheritdoc cref="IAttributeDictionary"/>
        public string DeleteKey(string key)
        {
            return (string) Do.rb_funcallv(Value, "delete_key", (RubyValue) key);
        }

        public override string ToString()
        {
            var rubyResult = (RubyValue[]) Do.rb_funcallv(Value, "to_a");
            var builder = new StringBuilder();
            builder.Append(base.ToString());
            // Drops the last character of the base text; the closing '>' is appended after the
            // entry list instead.
            builder.Remove(builder.Length - 1, 1);
            builder.Append(" {");
            var entriesText = string.Join(", ", rubyResult.Select(entry =>
            {
                // to_a yields each entry as a two-element array of key and value, so a dictionary
                // holding width 5 contributes "width = 5" to the text.
                var entries = (RubyValue[]) entry;
                return $"{entries[0]} = {entries[1]}";
            }));
            builder.Append(entriesText);
            builder.Append("}>");

            return builder.ToString();
        }
    }
}
