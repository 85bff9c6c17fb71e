/*
 * Creates a Ruby UI::Toolbar with the given name and forwards item, separator and visibility calls
 * to it.
 */
using System;
using System.Runtime.InteropServices;
using Eltador.Ruby;
using static Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.UI;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.UI
{
    class Toolbar : RubyInstance, IToolbar
    {
        static RubyValue ToolbarClass { get; }

        static Toolbar()
        {
            var uiValue = RubyApi.Do.rb_const_get(RubyApi.Object, "UI");
            ToolbarClass = RubyApi.Do.rb_const_get(uiValue, "Toolbar");
        }

        public Toolbar(string name) : base(RubyValue.Nil)
        {
            // Value stays nil from the base constructor until the Ruby toolbar is created here.
            Value = RubyApi.Do.rb_funcallv(ToolbarClass, "new", (RubyValue) name);
        }

        public void AddItem(ICommand command)
        {
            // The command must implement IRubyInstance to supply its Ruby value, or the cast
            // throws InvalidCastException.
            RubyApi.Do.rb_funcallv(Value, "add_item", ((IRubyInstance) command).Value);
            // A GC handle keeps the .NET command, and with it the block delegates Ruby calls back
            // into, from being collected while only the Ruby toolbar refers to it.
            GCHandle.Alloc(command);
        }

        public void AddSeparator()
        {
            RubyApi.Do.rb_funcallv(Value, "add_separator");
        }

        public void Show()
        {
            RubyApi.Do.rb_funcallv(Value, "show");
        }

        public void Hide()
        {
            RubyApi.Do.rb_funcallv(Value, "hide");
        }

        public void Restore()
        {
            RubyApi.Do.rb_funcallv(Value, "restore");
        }

        public bool IsVisible => (bool) RubyApi.Do.rb_funcallv(Value, "visible?");
    }
}
