/*
 * Bridges Ruby frameChange callbacks to IFrameChangeObserver. The static constructor registers the
 * Ruby class, its allocator and the method once, and it needs the Eltador module to already exist.
 * GetRubyValue supplies the Ruby object tied to a given .NET observer.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    /// <summary>
    /// Defines the Ruby class Eltador::FrameChangeObserver and forwards frameChange calls to an
    /// IFrameChangeObserver.
    /// </summary>
    static class FrameChangeObserver
    {
        static readonly RubyValue ThisClass;

        static FrameChangeObserver()
        {
            var eltadorModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");

            ThisClass = RubyApi.Do.rb_define_class_under(eltadorModule, nameof(FrameChangeObserver), RubyApi.Object);
            RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<IFrameChangeObserver>.Allocate);

            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "frameChange", OnFrameChange);
        }

        public static RubyValue GetRubyValue(IFrameChangeObserver observer) =>
            Allocator<IFrameChangeObserver>.Get(observer, ThisClass);

        /// <summary>
        /// Only the target scene and the progress are forwarded, and fromScene is ignored.
        /// percentDone is converted to a double before the call.
        /// </summary>
        static RubyValue OnFrameChange(RubyValue self, RubyValue fromScene, RubyValue toScene, RubyValue percentDone)
        {
            var instance = Allocator<IFrameChangeObserver>.Get(self);
            
            var scene = new Page(toScene);
            var percent = (double)percentDone;
            instance.OnFrameChange(scene, percent);

            return RubyValue.Nil;
        }
    }
}
