/*
 * Reads and writes the ShowTransition entry of a wrapped Ruby options provider through its [] and
 * []= methods, converting the result to bool on every read.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal class PageOptionsProvider : RubyInstance, IPageOptionsProvider
{
    public PageOptionsProvider(RubyValue value)
        : base(value)
    {

    }

    public bool ShowTransition
    {
        get
        {
            return (bool)RubyApi.Do.rb_funcallv(Value, "[]", "ShowTransition");
        }

        set
        {
            RubyApi.Do.rb_funcallv(Value, "[]=", "ShowTransition", value);
        }
    }
}
