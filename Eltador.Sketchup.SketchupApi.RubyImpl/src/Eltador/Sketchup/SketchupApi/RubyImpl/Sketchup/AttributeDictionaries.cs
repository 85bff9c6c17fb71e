using System.Collections;
using System.Collections.Generic;
using Eltador.Ruby;
using static Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    /// <summary>
    /// Wraps an entity's attribute dictionary collection.
    /// </summary>
    class AttributeDictionaries : Entity, IAttributeDictionaries
    {
        public AttributeDictionaries(RubyValue value) : base(value)
        {
        }

        /// <inheritdoc cref="IAttributeDictionaries"/>
        public IAttributeDictionary this[string name]
        {
            get
            {
                // A missing name comes back as nil and is returned as null, never as an empty
                // dictionary.
                var rubyValue = Do.rb_funcallv(Value, "[]", (RubyValue) name);
                if (rubyValue == RubyValue.Nil)
                {
                    return null;
                }

                return new AttributeDictionary(rubyValue);
            }
        }

        /// <inheritdoc cref="IAttributeDictionaries"/>
        public IEnumerator<IAttributeDictionary> GetEnumerator()
        {
            return GetAllAttributeDictionaries().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The each method returns either a RubyValue enumerator or undef if called without a block. So we have to call
        /// the each method with a specific block which will simply fill a .NET list. The list is returned as an enumerator.
        /// </summary>
        /// <returns>An enumerator over all attribute dictionaries.</returns>
        private List<IAttributeDictionary> GetAllAttributeDictionaries()
        {
            // A snapshot is built, so dictionaries added or removed later do not show in an
            // enumeration that has already started.
            var allAttributeDictionaries = new List<IAttributeDictionary>();

            // Each attribute dictionary is yield one by one.
            Do.rb_block_call(Value, "each", 0, null,
                (arg, data, numberOfParameters, parameters) =>
                {
                    // The block receives each dictionary as its first argument.
                    allAttributeDictionaries.Add(new AttributeDictionary(arg));

                    return RubyValue.Nil;
                });

            return allAttributeDictionaries;
        }
    }
}
