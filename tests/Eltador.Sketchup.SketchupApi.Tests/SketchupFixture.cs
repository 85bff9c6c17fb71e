using Eltador.Ruby;
using Eltador.Ruby.Tests;

namespace Eltador.Sketchup.SketchupApi.Tests;

/// <summary>Ruby with the SketchUp stand-in (stubs/SketchupRuby) loaded, as SketchUp has its Ruby API before a plug-in starts.</summary>
public sealed class SketchupFixture : IDisposable
{
    public SketchupFixture()
    {
        var stub = Path.Combine(AppContext.BaseDirectory, "SketchupRuby", "sketchup.rb");
        Ruby.Run(() => RubyApi.Do.rb_eval_string($"require '{stub}'"));
    }

    public RubyFixture Ruby { get; } = new();

    public RubyValue Eval(string code) => RubyApi.Do.rb_eval_string(code);

    public void Dispose() => Ruby.Dispose();
}
