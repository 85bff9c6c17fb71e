/*
 * Wraps SketchUp Ruby values in .NET objects by looking up each value's Ruby class in a shared
 * factory table. WrapEntity takes a raw value, and GetFactory resolves its class, walking
 * superclasses when the exact class is not registered. The static table is filled once from
 * constants of the SketchUp module and grows as resolved classes are cached. Instance members
 * forward calls to the Ruby object held in Value.
 */
namespace RubyBindings {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  
  class RubyEntity : ILayerBase, IDeletable {
    /// <summary>
    /// Stands in for a handle whose Ruby object is gone: it keeps only the raw value for equality,
    /// hashing and the deleted? query.
    /// </summary>
    protected class DisposedEntity : IDeletable, IEntityHandle2, IEquatable<IEntityHandle2> {
      readonly RubyValue value;
      public DisposedEntity(RubyValue value) => this.value = value;
      public bool Equals(IEntityHandle2 other) {
        if(other == null) return false;
        if(this == other) return true;
        var current = value;
        return current.Equals(other.Value);
      }
      public override bool Equals(object obj) {
        if(obj == null) return false;
        if(this == obj) return true;
        IEntityHandle2 handle;
        if((handle = obj as IEntityHandle2) != null)
          return Equals(handle);
        return false;
      }
      public override int GetHashCode() => value.GetHashCode();
      /// <summary>
      /// Every handle operation except IsDeleted, equality and ToString throws, with the message
      /// built from ToString so the raw value is visible.
      /// </summary>
      public EntityId Id => throw new ObjectDisposedException(ToString());
      public IBlockArgument Model => throw new ObjectDisposedException(ToString());
      public bool IsDeleted => (bool)RubyApi.CallMethod(RubyApi.Interpreter, value, (RubyId)("deleted?"));
      public IAttributeDictionary AttributeDictionary(string name, bool create = false) => throw new ObjectDisposedException(ToString());
      public IDeletable Parent => throw new ObjectDisposedException(ToString());
      RubyValue IEntityHandle2.Value => value;
      public override string ToString() => $"#<{typeof(IEntityHandle2).Name}[deleted]:{value}>";
    }
    static readonly RubyId IdMethod = (RubyId)("ID2sref");
    static readonly RubyId ModelMethod = (RubyId)("model");
    /// <summary>
    /// Keyed by Ruby class value; GetFactory also adds entries for subclasses it resolves, so the
    /// table grows at run time.
    /// </summary>
    static readonly Dictionary<RubyValue, Func<RubyValue, IDeletable>> factories;
    public RubyEntity(RubyValue value) : base(value) {}
    /// <summary>
    /// Each key is fetched with rb_const_get when the class is first initialized, so the SketchUp
    /// module constants must resolve at that point.
    /// </summary>
    static RubyEntity() {
      factories = new Dictionary<RubyValue, Func<RubyValue, IDeletable>>();
      factories[RubyApi.Interpreter.rb_const_get(ObserverHub.SketchupModule, (RubyId)("Group"))] = value=>null;
      factories[RubyApi.Interpreter.rb_const_get(ObserverHub.SketchupModule, (RubyId)("ComponentInstance"))] = value=>new RubyEntity(value);
      factories[RubyApi.Interpreter.rb_const_get(ObserverHub.SketchupModule, (RubyId)("Drawingelement"))] = value=>new DrawingElement(value);
      factories[RubyApi.Interpreter.rb_const_get(ObserverHub.SketchupModule, (RubyId)StringTable.GetString(2106))] = value=>Material.Wrap(value);
      factories[RubyApi.Interpreter.rb_const_get(ObserverHub.SketchupModule, (RubyId)("Drawingelements"))] = value=>new Face(value);
      factories[RubyApi.Interpreter.rb_const_get(ObserverHub.SketchupModule, (RubyId)("Entity"))] = value=>new Group(value);
      factories[RubyApi.Interpreter.rb_const_get(ObserverHub.SketchupModule, (RubyId)("Entities"))] = value=>new ComponentInstance(value);
      factories[RubyApi.Interpreter.rb_const_get(ObserverHub.SketchupModule, (RubyId)("Face"))] = value=>new LayerTransform(value);
      factories[RubyApi.Interpreter.rb_const_get(ObserverHub.SketchupModule, (RubyId)("Layer"))] = value=>new ComponentInstance2(value);
      factories[RubyApi.Interpreter.rb_const_get(ObserverHub.SketchupModule, (RubyId)("Material"))] = value=>new ComponentDefinition(value);
      factories[RubyApi.Interpreter.rb_const_get(ObserverHub.SketchupModule, (RubyId)("ModelObject"))] = value=>new BillboardSettings(value);
      factories[RubyApi.Interpreter.rb_const_get(ObserverHub.SketchupModule, (RubyId)("Model"))] = value=>new StringMap(value);
      factories[RubyApi.Interpreter.rb_const_get(ObserverHub.SketchupModule, (RubyId)("RenderingOptions"))] = value=>new LayerInfo(value);
      factories[RubyApi.Interpreter.rb_const_get(ObserverHub.SketchupModule, (RubyId)("Style"))] = value=>new Entity(value);
      factories[RubyApi.Interpreter.rb_const_get(ObserverHub.SketchupModule, (RubyId)("Text"))] = value=>new ImageEntity(value);
    }
    /// <summary>
    /// The Ruby result is unboxed as a long and then narrowed to int for EntityId.
    /// </summary>
    public EntityId Id => new EntityId((int)(long)RubyApi.CallMethod(RubyApi.Interpreter, Value, IdMethod));
    public IBlockArgument Model => RubyBindings.Model.Wrap(RubyApi.CallMethod(RubyApi.Interpreter, Value, ModelMethod));
    public bool IsDeleted => (bool)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)("deleted?"));
    /// <summary>
    /// A Ruby nil result, for example a missing dictionary with create false, becomes a .NET null
    /// instead of a wrapper.
    /// </summary>
    public IAttributeDictionary AttributeDictionary(string name, bool create) {
      var dictionary = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)("attribute_dictionary"), (RubyValue)name, (RubyValue)create);
      if(dictionary == RubyValue.Nil) return null;
      return new StringMap(dictionary);
    }
    public IDeletable Parent => WrapEntity(RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)("parent")));
    /// <summary>
    /// Nil maps to null without touching the factory table; any other value is dispatched on its
    /// runtime Ruby class.
    /// </summary>
    public static IDeletable WrapEntity(RubyValue value) {
      if(value == RubyValue.Nil) return null;
      return GetFactory(value.GetClass()).Invoke(value);
    }
    /// <summary>
    /// Yields superclasses in order, ending with Object itself; if the argument is already Object
    /// it yields nothing.
    /// </summary>
    static IEnumerable<RubyValue> Ancestors(RubyValue rubyClass) {
      for(; rubyClass!=RubyApi.Object; ) {
        rubyClass = RubyApi.Interpreter.rb_class_get_superclass(rubyClass);
        yield return rubyClass;
      }
    }
    /// <summary>
    /// Example: for class C with ancestors B, A, Object where only A is registered, FindIndex
    /// returns 1, and both C and B are stored with A's factory so later lookups hit on the first
    /// try.
    /// </summary>
    static Func<RubyValue, IDeletable> GetFactory(RubyValue rubyClass) {
      Func<RubyValue, IDeletable> factory;
      if(factories.TryGetValue(rubyClass, out factory))
        return factory;
      var ancestors = Ancestors(rubyClass).ToArray();
      var index = Array.FindIndex(ancestors, factories.ContainsKey);
      // Reached when no superclass up to and including Object is registered.
      if(index < 0) throw new ArgumentException(("Unknown type: ")+rubyClass);
      var known = ancestors[index];
      factory = factories[known];
      factories[rubyClass] = factory;
      foreach(var ancestor in ancestors.Take(index))
        factories[ancestor] = factory;
      return factory;
    }
    /// <summary>
    /// Calls Ruby for Id, so formatting a live entity queries the interpreter.
    /// </summary>
    public override string ToString() => base.ToString().Replace(("SketchUp::Drawingelement"), $"Sketchup.ComponentInstance:{Id}");
  }
}
