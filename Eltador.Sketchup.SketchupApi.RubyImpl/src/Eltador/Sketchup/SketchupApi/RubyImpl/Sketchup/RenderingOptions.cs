/*
 * Wraps a Ruby rendering options object, reading its DisplaySectionCuts entry through [] as a
 * bool. Observers are registered through the Ruby counterparts from RenderingOptionsObserver.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal class RenderingOptions : Entity, IRenderingOptions
{
    public RenderingOptions(RubyValue value)
        : base(value)
    {

    }

    public bool DisplaySectionCuts
    {
        get
        {
            return (bool)RubyApi.Do.rb_funcallv(Value, "[]", "DisplaySectionCuts");
        }
    }

    public void AddObserver(IRenderingOptionsObserver observer)
    {
        // The first call here runs the static constructor of RenderingOptionsObserver, which
        // defines the Ruby observer class.
        var observerValue = RenderingOptionsObserver.GetRubyValue(observer);
        RubyApi.Do.rb_funcallv(Value, "add_observer", observerValue);
    }


    public void RemoveObserver(IRenderingOptionsObserver observer)
    {
        var observerValue = RenderingOptionsObserver.GetRubyValue(observer);
        RubyApi.Do.rb_funcallv(Value, "remove_observer", observerValue);
    }
}
