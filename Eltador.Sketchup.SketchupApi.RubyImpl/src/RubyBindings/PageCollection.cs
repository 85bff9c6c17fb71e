/*
 * Wraps a Ruby page collection. Callers can list its pages as Entity wrappers, attach or detach
 * observers converted through EntityBinding, and add a page by name.
 */
using System;

namespace RubyBindings
{
  internal class PageCollection : RubyEntity, IPageCollection
  {
    public PageCollection(RubyValue value) : base(value) { }
    private static readonly RubyId toArrayId = (RubyId)StringTable.GetString(779);
    public IPage[] ToArray() => Array.ConvertAll<RubyValue, IPage>((RubyValue[])RubyApi.CallMethod(RubyApi.Interpreter, Value, toArrayId), value => new Entity(value));
    public void AddObserver(IPageObserver observer) => RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1607), EntityBinding.ToRubyValue(observer));
    public void RemoveObserver(IPageObserver observer) => RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1632), EntityBinding.ToRubyValue(observer));
    public IPage AddPage(string name)
    {
      var page = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(2623), (RubyValue)name);
      // A nil from Ruby means no page was created, and the caller receives null instead of a
      // wrapper.
      if (page == RubyValue.Nil)
        return null;
      else
        return new Entity(page);
    }
  }
}
