/*
 * Creates SketchUp cursors from image paths through the Ruby UI module and sets the active cursor
 * by its id.
 */
using System;
using System.Collections.Generic;
using Eltador.Ruby;
using static Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.UI;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.UI
{
    public class CursorUtility : ICursorUtility
    {
        private static readonly RubyValue UiModule;

        static CursorUtility() => UiModule = RubyApi.Do.rb_const_get(RubyApi.Object, "UI");

        public int CreateCursor(string cursorPath)
        {
            // The cache belongs to this instance, so each path reaches create_cursor at most once
            // per CursorUtility and later calls return the stored id.
            if (!_cursorCache.ContainsKey(cursorPath))
            {
                var zero = (RubyValue) 0;
                // Passes 0 for both remaining arguments of create_cursor.
                var rubyCursorId = RubyApi.Do.rb_funcallv(UiModule, "create_cursor", (RubyValue) cursorPath, zero, zero);
                _cursorCache[cursorPath] = (int) rubyCursorId;
            }

            return _cursorCache[cursorPath];
        }

        public void SetCursor(int cursorId)
        {
            var id = (RubyValue) cursorId;
            RubyApi.Do.rb_funcallv(UiModule, "set_cursor", id);
        }

        private readonly Dictionary<string, int> _cursorCache = new Dictionary<string, int>();
    }
}
