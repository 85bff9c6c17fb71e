/*
 * Creates a Ruby class that lets Ruby code call back into a CLR IEntitiesObserver, and wraps
 * observers as instances of that class. All the setup runs in the static constructor, before the
 * first Wrap call.
 */
namespace RubyBindings
{
    internal static class RubyClassRegistration
    {
        private static readonly RubyValue SketchupApiClass;
        static RubyClassRegistration()
        {
            // These lookups need the Ruby constants SketchupConnector and SketchupApi::RubyImpl to
            // be defined before this type is first used.
            RubyValue sketchupConnector = RubyApi.Interpreter.rb_const_get( RubyApi.Object, (RubyId) "SketchupConnector" );
            RubyValue sketchupApi = RubyApi.Interpreter.rb_const_get( RubyApi.Object, (RubyId) "SketchupApi" );
            RubyValue rubyImpl = RubyApi.Interpreter.rb_const_get( sketchupApi, (RubyId) "RubyImpl" );
            // Defines RubyImpl under SketchupConnector with SketchupApi::RubyImpl as its
            // superclass.
            SketchupApiClass = RubyApi.Interpreter.rb_define_class_under( 
                sketchupConnector, 
                "RubyImpl", 
                rubyImpl );
            RubyApi.CreateNativeFunc(
                RubyApi.Interpreter,
                SketchupApiClass,
                new RubyApi.MethodDescriptor( ObjectBridge<IEntitiesObserver>.Allocate )
            );
            // The Ruby method names "Definition" and "test" are bound to OnDefinitionAdded and
            // OnChanged.
            RubyApi.DefineMethod(
                RubyApi.Interpreter,
                SketchupApiClass,
                "Definition", 
                new RubyApi.MethodDelegate( OnDefinitionAdded ) 
            );
            RubyApi.DefineMethod(
                RubyApi.Interpreter, 
                SketchupApiClass,
                "test", 
                new RubyApi.MethodDelegate( OnChanged ) 
            );
        }

        public static RubyValue Wrap(IEntitiesObserver observer)
        {
            // Gives a Ruby value of the registered class that carries the observer, so Ruby calls
            // on it reach the handlers below.
            return ObjectBridge<IEntitiesObserver>.Unwrap( observer, SketchupApiClass );
        }
        
        private static RubyValue OnDefinitionAdded(RubyValue self, RubyValue collection, RubyValue element)
        {
            // The observer is recovered from self. The collection argument is not used, and the
            // element is wrapped as a ComponentDefinition.
            ObjectBridge<IEntitiesObserver>.Unwrap( self ).OnDefinitionAdded( new ComponentDefinition( element ) );
            return RubyValue.Nil;
        }

        private static RubyValue OnChanged(RubyValue self, RubyValue collection, RubyValue element)
        {
            // Both the collection and element arguments are ignored, and Ruby receives nil.
            ObjectBridge<IEntitiesObserver>.Unwrap( self ).OnChanged();
            return RubyValue.Nil;
        }
    }
}
