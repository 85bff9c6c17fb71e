/*
 * Defines a Ruby class under a constant looked up on Object, with a native allocator and one
 * native method. This lets C# entity handles be handed to Ruby. The static constructor registers
 * all of this once, before Wrap or the callback can run. When Ruby calls the method, the receiver
 * is unwrapped back to its IEntityHandle and the call is forwarded.
 */
namespace RubyBindings
{
  internal static class FaceBinding
  {
    private static readonly RubyValue rubyClass;
    static FaceBinding()
    {
      var parent = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(529));
      rubyClass = RubyApi.Interpreter.rb_define_class_under(parent, StringTable.GetString(2388), RubyApi.Object);
      RubyApi.CreateNativeFunc(RubyApi.Interpreter, rubyClass, new RubyApi.NativeFuncNoArgs(RubyWrapper<IEntityHandle>.Allocate));
      RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(2427), new RubyApi.NativeFuncThreeArgs(FrameChange));
    }
    public static RubyValue Wrap(IEntityHandle handle)
    {
      return RubyWrapper<IEntityHandle>.Unwrap(handle, rubyClass);
    }
    /// <summary>
    /// fromPage is ignored. Only the target page, wrapped as an Entity, and the progress value,
    /// cast to double, are passed on. The method returns nil to Ruby.
    /// </summary>
    private static RubyValue FrameChange(RubyValue self, RubyValue fromPage, RubyValue toPage, RubyValue percentDone)
    {
      RubyWrapper<IEntityHandle>.Unwrap(self).FrameChange(new Entity(toPage), (double)percentDone);
      return RubyValue.Nil;
    }
  }
}
