/*
 * Exposes .NET IViewObserver objects to Ruby as Eltador::ViewObserver, a subclass of
 * Sketchup::ViewObserver. View.AddObserver and RemoveObserver pass the Ruby object from
 * GetRubyValue to the view.
 */
using Eltador.Ruby;
using Api = Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{

  internal static class ViewObserver
  {

    #region Variables
    private static readonly RubyValue ThisClass = Api.Do.rb_define_class_under(
      Api.Do.rb_const_get(Api.Object, ( RubyId ) "Eltador"), "ViewObserver",
      Api.Do.rb_const_get(Api.Do.rb_const_get(Api.Object, ( RubyId ) "Sketchup"), ( RubyId ) "ViewObserver"));
    #endregion

    #region Constructor
    static ViewObserver()
    {
      Api.rb_define_alloc_func_safe(Api.Do, ThisClass, Allocator<IViewObserver>.Allocate);
      Api.rb_define_method(Api.Do, ThisClass, "onViewChanged", OnViewChanged);
    }
    #endregion

    #region Public Methods
    public static RubyValue GetRubyValue(IViewObserver observer)
    {
      return Allocator<IViewObserver>.Get(observer, ThisClass);
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// This handler takes exactly one argument: the view is wrapped in a new View before it reaches
    /// the observer, and nil is returned.
    /// </summary>
    private static RubyValue OnViewChanged(RubyValue self, RubyValue view)
    {
      Allocator<IViewObserver>.Get(self).OnViewChanged(new View(view));

      return RubyValue.Nil;
    }
    #endregion

  }

}
