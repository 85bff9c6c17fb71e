/*
 * Defines the Ruby class Eltador::SelectionObserver as a subclass of Sketchup::SelectionObserver
 * and forwards its callbacks to a .NET ISelectionObserver. The static constructor looks up the
 * modules, creates the class, and ties its allocation to Allocator<ISelectionObserver>, so each
 * Ruby instance maps to one .NET observer. GetRubyValue gives callers the Ruby object to register
 * with a selection. When a callback fires, its handler recovers the .NET observer from self, wraps
 * the Ruby arguments in fresh Selection and Entity objects, and returns nil to Ruby.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal static class SelectionObserver
{
	private static readonly RubyValue ThisClass;

	static SelectionObserver()
	{
		// The Eltador module is defined in Sketchup's static constructor.
		var eltadorModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
		var sketchupModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
		var sketchupObserverClass = RubyApi.Do.rb_const_get(sketchupModule, "SelectionObserver");

		ThisClass = RubyApi.Do.rb_define_class_under(eltadorModule, "SelectionObserver", sketchupObserverClass);
		RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<ISelectionObserver>.Allocate);

		RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onSelectionAdded", OnSelectionAdded);
		RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onSelectionBulkChange", OnSelectionBulkChange);
		RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onSelectionCleared", OnSelectionCleared);
		RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onSelectionRemoved", OnSelectionRemoved);
		// This name is bound to the same handler as onSelectionRemoved, so a callback under either
		// name reaches OnSelectionRemoved.
		RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onSelectedRemoved", OnSelectionRemoved);
	}

	public static RubyValue GetRubyValue(ISelectionObserver observer)
	{
		return Allocator<ISelectionObserver>.Get(observer, ThisClass);
	}

	private static RubyValue OnSelectionAdded(RubyValue self, RubyValue selection, RubyValue entity)
	{
		// Entity.Create picks the wrapper type from the Ruby entity.
		Allocator<ISelectionObserver>.Get(self).OnSelectionAdded(new Selection(selection), Entity.Create(entity));

		return RubyValue.Nil;
	}

	private static RubyValue OnSelectionBulkChange(RubyValue self, RubyValue selection)
	{
		Allocator<ISelectionObserver>.Get(self).OnSelectionBulkChange(new Selection(selection));

		return RubyValue.Nil;
	}

	private static RubyValue OnSelectionCleared(RubyValue self, RubyValue selection)
	{
		Allocator<ISelectionObserver>.Get(self).OnSelectionCleared(new Selection(selection));

		return RubyValue.Nil;
	}

	private static RubyValue OnSelectionRemoved(RubyValue self, RubyValue selection, RubyValue entity)
	{
		Allocator<ISelectionObserver>.Get(self).OnSelectionRemoved(new Selection(selection), Entity.Create(entity));

		return RubyValue.Nil;
	}
}
