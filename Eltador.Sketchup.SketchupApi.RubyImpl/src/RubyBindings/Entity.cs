/*
 * Exposes a Ruby object's properties as C# members. Each getter calls a Ruby method whose id comes
 * from StringTable, then casts or wraps the result. Nothing is cached, so every read makes a new
 * call into the interpreter.
 */
using System;

namespace RubyBindings
{
  internal class Entity : RubyEntity, IPage, IDeletable
  {
    public Entity(RubyValue value) : base(value) { }
    public string Name => (string)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1275));
    public DvecHandle Origin => new TransformWrapper(RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(2450)));
    public bool IsHidden => (bool)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(2463));
    /// <summary>
    /// The Ruby array is mapped element by element through RubyEntity.WrapEntity. The result has
    /// one wrapper per element, in the same order.
    /// </summary>
    public IDeletable[] Children => Array.ConvertAll<RubyValue, IDeletable>((RubyValue[])RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(2486)), RubyEntity.WrapEntity);
    public bool IsLocked => (bool)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(2517));
    /// <summary>
    /// Each element is wrapped as a LayerInfo, even though the property is typed as IArgumentValue.
    /// </summary>
    public IArgumentValue[] Components => Array.ConvertAll<RubyValue, IArgumentValue>((RubyValue[])RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(2554)), value => new LayerInfo(value));
    public bool IsVisible => (bool)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(2567));
    public IMeasurable Transform => new Measurement(RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(2600)));
  }
}
