/*
 * Wraps a Ruby menu object so that items, separators and submenus can be added from C#. Each call
 * is forwarded by name to the Ruby side.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Sketchup.SketchupApi.UI;
using Eltador.Sketchup.SketchupApi.RubyImpl;
using Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;
using Eltador.Sketchup.SketchupApi.RubyImpl.UI;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    public class Menu : RubyInstance, IMenu
    {
        public Menu(RubyValue value) : base(value)
        {
        }

        public void AddItem(ICommand command)
        {
            RubyApi.rb_funcallv(RubyApi.Do, Value, "add_item", ((IRubyInstance)command).Value);
            // Allocating a GCHandle keeps the command object reachable for the .NET collector
            // after its Ruby value is handed to the menu. The handle itself is not stored.
            System.Runtime.InteropServices.GCHandle.Alloc(command);
        }

        public void AddSeparator()
        {
            RubyApi.rb_funcallv(RubyApi.Do, Value, "add_separator");
        }

        public IMenu AddSubmenu(string title)
        {
            var value = RubyApi.rb_funcallv(RubyApi.Do, Value, "add_submenu", title);
            // Whatever Ruby returns is wrapped directly, with no nil check.
            return new Menu(value);
        }
    }
}
