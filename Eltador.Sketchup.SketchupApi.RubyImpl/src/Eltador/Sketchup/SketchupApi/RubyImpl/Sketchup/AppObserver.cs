/*
 * Exposes a .NET IAppObserver to Ruby as an instance of a class Eltador::AppObserver derived from
 * Sketchup::AppObserver. The static constructor, which C# runs before GetRubyValue is first used,
 * builds that class once and registers the native callbacks. GetRubyValue then has Allocator pair
 * an observer with a Ruby object of the class. When Ruby invokes a callback, the handler recovers
 * the .NET observer from self through Allocator and passes the model on wrapped in Model,
 * returning nil to Ruby.
 */
using Eltador.Ruby;
using static Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    /// <summary>
    /// Defines a Ruby subclass Eltador::AppObserver of Sketchup::AppObserver whose callbacks
    /// forward to a .NET IAppObserver.
    /// </summary>
    static class AppObserver
    {
        private static readonly RubyValue ThisClass;

        static AppObserver()
        {
            // Both modules must already exist in Ruby when this runs, since they are looked up
            // here rather than created.
            var eltadorModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
            var sketchupModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
            var baseClass = RubyApi.Do.rb_const_get(sketchupModule, "AppObserver");
            ThisClass = RubyApi.Do.rb_define_class_under(eltadorModule, "AppObserver", baseClass);
            RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<IAppObserver>.Allocate);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "expectsStartupModelNotifications", ExpectsStartupModelNotifications);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onActivateModel", OnActivateModel);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onNewModel", OnNewModel);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onOpenModel", OnOpenModel);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onQuit", OnQuit);
        }

        public static RubyValue GetRubyValue(IAppObserver observer)
        {
            return Allocator<IAppObserver>.Get(observer, ThisClass);
        }

        private static RubyValue OnActivateModel(RubyValue self, RubyValue model)
        {
            Allocator<IAppObserver>.Get(self).OnActivateModel(new Model(model));
            return RubyValue.Nil;
        }

        private static RubyValue OnNewModel(RubyValue self, RubyValue model)
        {
            // A nil model from Ruby reaches the observer as null rather than as a Model wrapping
            // nil.
            Allocator<IAppObserver>.Get(self).OnNewModel(model == RubyValue.Nil ? null : new Model(model));
            return RubyValue.Nil;
        }

        private static RubyValue OnOpenModel(RubyValue self, RubyValue model)
        {
            Allocator<IAppObserver>.Get(self).OnOpenModel(model == RubyValue.Nil ? null : new Model(model));
            return RubyValue.Nil;
        }

        private static RubyValue OnQuit(RubyValue self)
        {
            Allocator<IAppObserver>.Get(self).OnQuit();
            return RubyValue.Nil;
        }

        private static RubyValue ExpectsStartupModelNotifications(RubyValue self)
        {
            // Always answers false, declining the notifications SketchUp would otherwise send for
            // the model that is open at startup.
            return RubyValue.False;
        }
    }
}
