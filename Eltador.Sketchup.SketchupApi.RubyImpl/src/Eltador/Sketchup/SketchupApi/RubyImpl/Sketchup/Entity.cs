/*
 * Wraps Ruby Sketchup entity objects behind IEntity and turns any Ruby entity value into the
 * matching .NET wrapper. Create is the shared entry point for other wrappers and observers. It
 * filters out nil and model values, returns a DeletedEntity for erased entities, and otherwise
 * picks a factory keyed by the Ruby class. Factories starts with one entry per listed Sketchup
 * class and grows as subclasses are resolved through their superclass chain. Property reads call
 * into Ruby every time instead of caching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    class Entity : RubyInstance, IEntity
    {
        static readonly RubyId IdEntityId = (RubyId)"entityID";
        
        static readonly RubyId IdModel = (RubyId)"model";

        /// <summary>
        /// Maps a Ruby class value to a function that wraps an instance of that class. The static
        /// constructor fills it, and GetFactoryForType adds entries later when it resolves a
        /// subclass, so its contents change at run time.
        /// </summary>
        static readonly Dictionary<RubyValue, Func<RubyValue, IEntity>> Factories =
            new Dictionary<RubyValue, Func<RubyValue, IEntity>>();

        /// <summary>
        /// Kept apart from Factories because Create returns null for models instead of wrapping
        /// them.
        /// </summary>
        static readonly RubyValue ModelClass;

        /// <summary>
        /// Resolves each class constant from the Sketchup module once. Only exact classes are
        /// registered here, and subclasses are matched later by walking their superclasses.
        /// </summary>
        static Entity()
        {
            ModelClass = RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "Model");
            
            Factories[RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "Entity")] = value => new Entity(value);

            Factories[RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "Drawingelement")] = value => new DrawingElement(value);

            Factories[RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "Material")] = Material.CreateMaterial;

            Factories[RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "Face")] = value => new Face(value);

            Factories[RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "Edge")] = value => new Edge(value);

            Factories[RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "Group")] = value => new Group(value);

            Factories[RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "Image")] = value => new Image(value);

            Factories[RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "ComponentInstance")] =
                value => new ComponentInstance(value);

            Factories[RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "ComponentDefinition")] =
                value => new ComponentDefinition(value);

            Factories[RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "Behavior")] = value => new Behavior(value);

            Factories[RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "AttributeDictionaries")] =
                value => new AttributeDictionaries(value);

            Factories[RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "AttributeDictionary")] =
                value => new AttributeDictionary(value);

            Factories[RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "Layer")] = value => new Layer(value);

            Factories[RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "Page")] = value => new Page(value);

            Factories[RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "Texture")] = value => new Texture(value);
        }

        public Entity(RubyValue value) : base(value)
        {
        }

        public EntityId Id => new EntityId((int)value.rb_funcall(IdEntityId));

        /// <summary>
        /// Builds a new Model wrapper from the Ruby model on every read.
        /// </summary>
        public IModel Model => RubyImpl.Sketchup.Model.Create(value.rb_funcall(IdModel));

        public bool IsDeleted => value.rb_funcall("deleted?");

        public IAttributeDictionaries AttributeDictionaries
        {
            get
            {
                var dictionaries = value.rb_funcall("attribute_dictionaries");
                // Ruby returns nil when the entity has no dictionaries, and this maps that to null
                // instead of an empty wrapper.
                return dictionaries == RubyValue.Nil ? null : new AttributeDictionaries(dictionaries);
            }
        }

        public IAttributeDictionary AttributeDictionary(string name, bool create)
        {
            // A nil result, such as a missing dictionary requested with create false, becomes
            // null. The create flag is passed through to Ruby unchanged.
            var dictionary = value.rb_funcall("attribute_dictionary", (RubyValue)name, (RubyValue)create);
            return dictionary == RubyValue.Nil ? null : new AttributeDictionary(dictionary);
        }

        /// <summary>
        /// Goes through Create, so a parent that is nil or a Sketchup::Model yields null, and an
        /// erased parent yields a DeletedEntity.
        /// </summary>
        public IEntity Parent => Create(value.rb_funcall("parent"));

        public void AddObserver(IEntityObserver observer)
        {
            var rubyObserver = EntityObserver.GetRubyValue(observer);
            value.rb_funcall("add_observer", rubyObserver);
        }

        public void RemoveObserver(IEntityObserver observer)
        {
            var rubyObserver = EntityObserver.GetRubyValue(observer);
            value.rb_funcall("remove_observer", rubyObserver);
        }

        /// <summary>
        /// The order of checks matters: nil and Model come first, then the deleted check, then the
        /// factory lookup. A class with no registered factory anywhere up its chain throws
        /// ArgumentException.
        /// </summary>
        public static IEntity Create(RubyValue value)
        {
            if (value == RubyValue.Nil)
                return null;

            var rubyClass = value.GetRubyClass();

            if (rubyClass == ModelClass)
                return null;
            
            // We have to check if the entity is deleted first (see SCF *Known Issues & Limitations* assumption) 
            // since RubyApi.Do.rb_obj_is_instance_of seems to throw somewhere underneath creating additional
            // instances of DrawingElement.
            var deletedEntity = new DeletedEntity(value);
            if (deletedEntity.IsDeleted)
                return deletedEntity;

            var factory = GetFactoryForType(rubyClass);
            return factory(value);
        }

        /// <summary>
        /// Yields the superclass chain from the direct parent up to and including Object. A class
        /// that is already Object yields nothing.
        /// </summary>
        static IEnumerable<RubyValue> GetSuperClasses(RubyValue rubyClass)
        {
            while (rubyClass != RubyApi.Object)
            {
                rubyClass = RubyApi.Do.rb_class_get_superclass(rubyClass);
                yield return rubyClass;
            }
        }


        /// <summary>
        /// Tries an exact match first, then the nearest registered ancestor. For example, take a
        /// class C whose chain is B, Face, Drawingelement, Entity, Object, with B unregistered:
        /// index is 1, so both C and B are cached to the Face factory, and later lookups hit on the
        /// first try.
        /// </summary>
        static Func<RubyValue,IEntity> GetFactoryForType(RubyValue rubyClass)
        {
            if (Factories.TryGetValue(rubyClass, out var factory))
                return factory;
            
            var superClasses = GetSuperClasses(rubyClass).ToArray();
            var index = Array.FindIndex(superClasses, Factories.ContainsKey);
            if (index < 0)
                throw new ArgumentException($"No entity factory for ruby class {rubyClass}");

            var superClass = superClasses[index];
            factory = Factories[superClass];

            // Cache the instance factory so we don't need to do this lookup every time again
            Factories[rubyClass] = factory;

            // Also register this factory for the super classes for later look ups
            foreach (var c in superClasses.Take(index))
                Factories[c] = factory;

            return factory;
        }

        public override string ToString()
        {
            // A deleted entity is labelled without its Id. Otherwise " - Id" is inserted before
            // every ">" in the base text.
            if (IsDeleted)
                return base.ToString() + " [DELETED]";

            return base.ToString().Replace(">", $" - {Id}>");

        }

        /// <summary>
        /// Returned by Create for erased entities. Only IsDeleted, equality, hashing and ToString
        /// work, and every other member throws ObjectDisposedException.
        /// </summary>
        protected class DeletedEntity : IEntity, IRubyInstance
        {
            readonly RubyValue _value;

            public DeletedEntity(RubyValue value)
            {
                _value = value;
            }

            public bool Equals(IRubyInstance other)
            {
                if (other is null)
                    return false;

                // Equality uses the underlying Ruby value, so this matches any IRubyInstance whose
                // Value equals the wrapped value.
                return ReferenceEquals(this, other) || _value.Equals(other.Value);
            }

            public override bool Equals(object obj)
            {
                if (obj is null)
                    return false;

                return ReferenceEquals(this, obj) || obj is IRubyInstance other && Equals(other);
            }

            /// <summary>
            /// Hashes the Ruby value so hashing stays consistent with Equals.
            /// </summary>
            public override int GetHashCode() => _value.GetHashCode();

            public EntityId Id => throw new ObjectDisposedException(ToString());
            public IModel Model => throw new ObjectDisposedException(ToString());


            /// <summary>
            /// Still asks Ruby, because Create reads this to decide whether to return this object
            /// at all.
            /// </summary>
            public bool IsDeleted => _value.rb_funcall("deleted?");

            public IAttributeDictionaries AttributeDictionaries => throw new ObjectDisposedException(ToString());

            public IAttributeDictionary AttributeDictionary(string name, bool create = false) =>
                throw new ObjectDisposedException(ToString());

            public IEntity Parent => throw new ObjectDisposedException(ToString());
            public void AddObserver(IEntityObserver observer) => throw new ObjectDisposedException(ToString());

            public void RemoveObserver(IEntityObserver observer) => throw new ObjectDisposedException(ToString());

            public override string ToString() => $"{_value} [DELETED]";
            RubyValue IRubyInstance.Value => _value;
        }
    }
}
