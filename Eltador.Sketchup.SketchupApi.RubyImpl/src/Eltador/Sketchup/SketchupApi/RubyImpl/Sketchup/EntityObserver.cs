/*
 * Bridges Ruby entity observer callbacks to .NET IEntityObserver objects. The static constructor
 * registers the Ruby class, its allocator and both callback methods once, on first use.
 * GetRubyValue then gives Entity.AddObserver and RemoveObserver the Ruby object tied to a given
 * .NET observer. Each callback recovers the .NET observer from self, wraps the entity through
 * Entity.Create, and returns nil to Ruby.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    /// <summary>
    /// Defines the Ruby class Eltador::EntityObserver, a subclass of Sketchup::EntityObserver, and
    /// routes its callbacks to an IEntityObserver.
    /// </summary>
    static class EntityObserver
    {
        static readonly RubyValue ThisClass;

        static EntityObserver()
        {
            // The Eltador module must already exist on the Ruby side, or the static constructor
            // throws.
            var eltadorModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
            var sketchupModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
            var baseClass = RubyApi.Do.rb_const_get(sketchupModule, "EntityObserver");

            ThisClass = RubyApi.Do.rb_define_class_under(eltadorModule, nameof(EntityObserver), baseClass);
            RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<IEntityObserver>.Allocate);

            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onChangeEntity", OnChangeEntity);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onEraseEntity", OnEraseEntity);
        }

        public static RubyValue GetRubyValue(IEntityObserver observer) => Allocator<IEntityObserver>.Get(observer, ThisClass);

        static RubyValue OnChangeEntity(RubyValue self, RubyValue entity)
        {
            var instance = Allocator<IEntityObserver>.Get(self);
            
            // Because this goes through Entity.Create, an erased entity arrives as a DeletedEntity
            // and nil arrives as null. Handlers should check IsDeleted before reading Id or other
            // members, which would throw.
            instance.OnChangeEntity(Entity.Create(entity));

            return RubyValue.Nil;
        }

        static RubyValue OnEraseEntity(RubyValue self, RubyValue entity)
        {
            var instance = Allocator<IEntityObserver>.Get(self);
            
            instance.OnEraseEntity(Entity.Create(entity));

            return RubyValue.Nil;
        }
    }
}
