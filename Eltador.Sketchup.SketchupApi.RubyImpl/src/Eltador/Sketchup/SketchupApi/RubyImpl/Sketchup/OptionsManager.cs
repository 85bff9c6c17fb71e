/*
 * Wraps a Ruby options manager and exposes its PageOptions entry, fetched with [] on each read, as
 * a new PageOptionsProvider.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal class OptionsManager : RubyInstance, IOptionsManager
{

    public OptionsManager(RubyValue value)
        : base(value)
    {

    }

    public IPageOptionsProvider PageOptions
    {
        get
        {
            return new PageOptionsProvider(RubyApi.Do.rb_funcallv(Value, "[]", "PageOptions"));
        }
    }
}
