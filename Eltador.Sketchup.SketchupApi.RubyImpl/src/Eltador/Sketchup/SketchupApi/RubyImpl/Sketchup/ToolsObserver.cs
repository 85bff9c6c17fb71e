/*
 * Exposes .NET IToolsObserver objects to Ruby as Eltador::ToolsObserver, a subclass of
 * Sketchup::ToolsObserver. GetRubyValue gives the Ruby object for an observer, and
 * onActiveToolChanged is forwarded to the wrapped observer.
 */
using Eltador.Ruby;
using Api = Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{

  // ReSharper disable once InconsistentNaming
  internal static class ToolsObserver
  {

    #region Variables
    private static readonly RubyValue ThisClass = Api.Do.rb_define_class_under(
      Api.Do.rb_const_get(Api.Object, ( RubyId ) "Eltador"), "ToolsObserver",
      Api.Do.rb_const_get(Api.Do.rb_const_get(Api.Object, ( RubyId ) "Sketchup"), ( RubyId ) "ToolsObserver"));
    #endregion

    #region Constructor
    static ToolsObserver()
    {
      Api.rb_define_alloc_func_safe(Api.Do, ThisClass, Allocator<IToolsObserver>.Allocate);
      Api.rb_define_method(Api.Do, ThisClass, "onActiveToolChanged", OnActiveToolChanged);
    }
    #endregion

    #region Public Methods
    public static RubyValue GetRubyValue(IToolsObserver observer)
    {
      return Allocator<IToolsObserver>.Get(observer, ThisClass);
    }
    #endregion

    #region Private Methods
    private static RubyValue OnActiveToolChanged(int numberOfParameters, RubyValue[] parameters, RubyValue self)
    {
      // parameters[0] is not forwarded; the third Ruby argument is passed first as the int and the
      // second as the string. numberOfParameters is not checked, so at least three arguments are
      // needed.
      Allocator<IToolsObserver>.Get(self).OnActiveToolChanged(( int ) parameters[2], ( string ) parameters[1]);

      return RubyValue.Nil;
    }
    #endregion

  }

}
