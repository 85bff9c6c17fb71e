/*
 * Defines Eltador::RenderingOptionsObserver under the Ruby Eltador module, subclassing
 * Sketchup::RenderingOptionsObserver, when this class is first used. The class gets a single
 * callback. That callback finds the IRenderingOptionsObserver bound to the Ruby receiver and
 * passes it the changed options in a new RenderingOptions wrapper, then returns nil.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal static class RenderingOptionsObserver
{
    private static readonly RubyValue ThisClass;

    static RenderingOptionsObserver()
    {
        var eltadorModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
        var sketchupModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
        var thisParent = RubyApi.Do.rb_const_get(sketchupModule, "RenderingOptionsObserver");
        ThisClass = RubyApi.Do.rb_define_class_under(eltadorModule, "RenderingOptionsObserver", thisParent);

        RubyApi.Do.rb_define_alloc_func_safe(ThisClass, new RubyApi.RubyAllocFunc(Allocator<IRenderingOptionsObserver>.Allocate));
        RubyApi.Do.rb_define_method(ThisClass, "onRenderingOptionsChanged", new RubyApi.RubyFunc2(OnRenderingOptionsChanged));
    }

    public static RubyValue GetRubyValue(IRenderingOptionsObserver observer)
    {
        return Allocator<IRenderingOptionsObserver>.Get(observer, ThisClass);
    }

    /// <summary>
    /// The type argument from Ruby is accepted to match the two-argument binding but is not passed
    /// on, so the .NET observer only receives the options object.
    /// </summary>
    private static RubyValue OnRenderingOptionsChanged(RubyValue self, RubyValue renderingOptions, RubyValue type)
    {
        Allocator<IRenderingOptionsObserver>.Get(self).OnRenderingOptionsChanged(new RenderingOptions(renderingOptions));
        return RubyValue.Nil;
    }
}
