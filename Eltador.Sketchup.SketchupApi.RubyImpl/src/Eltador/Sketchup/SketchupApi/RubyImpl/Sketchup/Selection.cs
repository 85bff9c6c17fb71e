/*
 * Wraps a Ruby selection, listing its members as entity wrappers and registering observers through
 * SelectionObserver.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System;
using System.Linq;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal class Selection : RubyInstance, ISelection
{
    public Selection(RubyValue value)
        : base(value)
    {

    }

    public IEntity[] ToArray()
    {
        return Array.ConvertAll<RubyValue, IEntity>((RubyValue[])RubyApi.Do.rb_funcallv(Value, "to_a"), Entity.Create);
    }

    public void Set(IEntity entity)
    {
        // Copies the current selection and flips the entity's membership in the copy: it is
        // removed if present, otherwise added. The copy is passed to toggle as a new Ruby array,
        // and every item must implement IRubyInstance.
        var list = ToArray().ToList();
        if (!list.Remove(entity))
            list.Add(entity);
        var arrayValue = RubyApi.Do.rb_ary_new_from_values(list.Count, list.Select(x => ((IRubyInstance)x).Value).ToArray());
        RubyApi.Do.rb_funcallv(Value, "toggle", arrayValue);
    }

    public void AddObserver(ISelectionObserver observer)
    {
        var observerValue = SelectionObserver.GetRubyValue(observer);
        RubyApi.Do.rb_funcallv(Value, "add_observer", observerValue);
    }
}
