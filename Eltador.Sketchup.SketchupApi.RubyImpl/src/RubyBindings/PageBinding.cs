/*
 * Registers a Ruby subclass whose native method forwards notifications to a C# IPageHandle, and
 * wraps handles as instances of that class. Registration happens once, in the static constructor.
 */
namespace RubyBindings
{
  internal static class PageBinding
  {
    private static readonly RubyValue rubyClass;
    static PageBinding()
    {
      var outer = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(529));
      var module = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(544));
      // The base class is looked up inside a second module under the same name id that the new
      // class receives. The new class therefore subclasses a class of the same name from another
      // namespace.
      var baseClass = RubyApi.Interpreter.rb_const_get(module, (RubyId)StringTable.GetString(2630));
      rubyClass = RubyApi.Interpreter.rb_define_class_under(outer, StringTable.GetString(2630), baseClass);
      RubyApi.CreateNativeFunc(RubyApi.Interpreter, rubyClass, new RubyApi.NativeFuncNoArgs(RubyWrapper<IPageHandle>.Allocate));
      RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(2657), new RubyApi.NativeFuncVarArgs(OnNotify));
    }
    public static RubyValue Wrap(IPageHandle handle)
    {
      return RubyWrapper<IPageHandle>.Unwrap(handle, rubyClass);
    }
    /// <summary>
    /// Expects at least three arguments. It reads argv[2] as a long narrowed to int and argv[1] as
    /// a string, and ignores argv[0].
    /// </summary>
    private static RubyValue OnNotify(int argc, RubyValue[] argv, RubyValue self)
    {
      RubyWrapper<IPageHandle>.Unwrap(self).OnNotify((int)(long)argv[2], (string)argv[1]);
      return RubyValue.Nil;
    }
  }
}
