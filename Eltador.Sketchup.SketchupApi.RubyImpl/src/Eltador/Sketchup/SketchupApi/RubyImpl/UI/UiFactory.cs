/*
 * Creates toolbars, commands and menus backed by the Ruby UI module, and registers context menu
 * callbacks that hand each Ruby menu to a .NET action.
 */
using System;
using System.Runtime.InteropServices;
using Eltador.Ruby;
using static Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Sketchup.SketchupApi.UI;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.UI
{
    public class UiFactory : IUiFactory
    {
        static UiFactory() => UiModule = RubyApi.Do.rb_const_get(RubyApi.Object, "UI");

        public static RubyValue UiModule { get; }

        public IToolbar CreateToolbar(string name)
        {
            return new Toolbar(name);
        }

        public ICommand CreateCommand(string menuText)
        {
            return new Command(menuText);
        }

        public IMenu GetMenu(string name)
        {
            return new Sketchup.Menu(RubyApi.Do.rb_funcallv(UiModule, "menu", (RubyValue) name));
        }

        public void AddContextMenuHandler(Action<IMenu> contextFunction)
        {
            // Ruby yields the context menu as the block argument; an exception from the action
            // goes to RecoverFromException, and its result is returned to Ruby.
            RubyApi.RubyBlockFunc blockFunc = (blockArg, data, numberOfParameters, parameters) =>
            {
                try
                {
                    contextFunction(new Sketchup.Menu(blockArg));
                    return RubyValue.Nil;
                }
                catch (Exception ex)
                {
                    return RubyApi.RecoverFromException(ex);
                }
            };
            // After this method returns, only Ruby refers to the delegate, so the GC handle keeps
            // it from being collected while Ruby can still call it.
            GCHandle.Alloc(blockFunc);
            RubyApi.Do.rb_block_call(UiModule, "add_context_menu_handler", 0, new RubyValue[0], blockFunc);
        }
    }
}
