/*
 * Wraps a Ruby component definition and reads its name, file path, entities, behavior and
 * instances by calling Ruby methods on the wrapped value at each access. Results are cast to CLR
 * types or wrapped in other binding classes such as FaceCollection and ComponentInstance2. Only
 * the method symbols are kept between calls.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace RubyBindings
{
    internal class ComponentDefinition : DrawingElement, IComponentDefinition
    {
        public ComponentDefinition(RubyValue value) : base(value) {}

        /// <summary>
        /// Symbols are created once by the static initializers and reused on every call, so no
        /// string conversion happens per access.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static readonly RubyId name = (RubyId) "name";
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static readonly RubyId entities = (RubyId) "entities";
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static readonly RubyId instances = (RubyId) "instances";
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static readonly RubyId path = (RubyId) "path";
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static readonly RubyId save_as = (RubyId) "save_as";
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static readonly RubyId behavior = (RubyId) "behavior";
        
        public string Name
        {
            // ReSharper disable once AssignNullToNotNullAttribute
            get => (string) RubyApi.CallMethod( RubyApi.Interpreter, Value, name );
            // The setter builds the name= symbol on each assignment and converts the string to a
            // RubyValue before calling it.
            set => RubyApi.CallMethod( RubyApi.Interpreter, Value, (RubyId) "name=", (RubyValue) value );
        }

        public string Path
        {
            get
            {
                RubyValue res = RubyApi.CallMethod( RubyApi.Interpreter, Value, path );
                // A false result from the Ruby path call maps to null, so callers must check the
                // result before using it as a string.
                if ( RubyValue.AreEqual( res, RubyValue.False ) ) return null;
                return (string) res;
            }
        }

        /// <summary>
        /// Each read creates a new FaceCollection wrapper over the Ruby entities.
        /// </summary>
        public IEntities Document => new FaceCollection( RubyApi.CallMethod( RubyApi.Interpreter, Value, entities ) );

        public IBillboardConfig Behavior => new BillboardSettings(RubyApi.CallMethod(RubyApi.Interpreter, Value, behavior));

        public IComponentInstance[] GetInstances()
        {
            // The Ruby result is cast directly to an array. Each element gets its own
            // ComponentInstance2 wrapper in the same order, so an empty Ruby array gives an empty
            // result.
            RubyValue[] instances = (RubyValue[]) RubyApi.CallMethod(RubyApi.Interpreter, Value, ComponentDefinition.instances);
            return Array.ConvertAll( instances, inst => (IComponentInstance) new ComponentInstance2( inst ) );
        }
        
        public void SaveAs(string filePath)
        {
            // The save_as result is read as a boolean, and false becomes an exception instead of a
            // return value.
            if (!(bool) RubyApi.CallMethod(RubyApi.Interpreter, Value, save_as, (RubyValue) filePath))
                throw new Exception("Saving Component's definition failed in SU");
        }
    }
}
