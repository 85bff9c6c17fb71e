/*
 * Creates the Ruby class Eltador::ShadowInfoObserver as a subclass of
 * Sketchup::ShadowInfoObserver. Its onShadowInfoChanged callback is routed to the .NET
 * IShadowInfoObserver tied to the Ruby instance through Allocator. GetRubyValue supplies the Ruby
 * object that ShadowInfo.AddObserver registers.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal static class ShadowInfoObserver
{
	private static readonly RubyValue ThisClass;

	static ShadowInfoObserver()
	{
		var eltadorModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
		var sketchupModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
		var shadowInfoObserverClass = RubyApi.Do.rb_const_get(sketchupModule, "ShadowInfoObserver");

		ThisClass = RubyApi.Do.rb_define_class_under(eltadorModule, "ShadowInfoObserver", shadowInfoObserverClass);
		RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<IShadowInfoObserver>.Allocate);

		RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onShadowInfoChanged", OnShadowInfoChanged);
	}

	private static RubyValue OnShadowInfoChanged(RubyValue self, RubyValue shadowInfo, RubyValue type)
	{
		// The Ruby change type is cast to int and then to the enum without a range check, so an
		// unnamed value reaches the observer as it is.
		Allocator<IShadowInfoObserver>.Get(self).OnShadowInfoChanged(new ShadowInfo(shadowInfo), (ShadowInfoChangeType)(int)type);

		return RubyValue.Nil;
	}

	public static RubyValue GetRubyValue(IShadowInfoObserver observer)
	{
		return Allocator<IShadowInfoObserver>.Get(observer, ThisClass);
	}
}
