/*
 * Defines Eltador::PagesObserver in Ruby as a subclass of Sketchup::PagesObserver the first time
 * this class is used. Its callbacks are routed to the IPagesObserver behind each Ruby instance.
 * GetRubyValue supplies the Ruby object that Pages.AddObserver and RemoveObserver register. Each
 * callback wraps the Ruby pages collection in a new Pages. The add and remove callbacks also wrap
 * the affected page in a new Page. Every callback returns nil.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal static class PagesObserver
{
    private static readonly RubyValue ThisClass;

    static PagesObserver()
    {
        var eltadorModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
        var sketchupModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
        var thisParent = RubyApi.Do.rb_const_get(sketchupModule, "PagesObserver");
        ThisClass = RubyApi.Do.rb_define_class_under(eltadorModule, "PagesObserver", thisParent);

        RubyApi.Do.rb_define_alloc_func_safe(ThisClass, new RubyApi.RubyAllocFunc(Allocator<IPagesObserver>.Allocate));
        RubyApi.Do.rb_define_method(ThisClass, "onContentsModified", new RubyApi.RubyFunc1(OnContentsModified));
        // The element callbacks receive two Ruby arguments after self, the collection and the
        // page, so they are bound with RubyFunc2 rather than RubyFunc1.
        RubyApi.Do.rb_define_method(ThisClass, "onElementAdded", new RubyApi.RubyFunc2(OnElementAdded));
        RubyApi.Do.rb_define_method(ThisClass, "onElementRemoved", new RubyApi.RubyFunc2(OnElementRemoved));
    }

    public static RubyValue GetRubyValue(IPagesObserver observer)
    {
        return Allocator<IPagesObserver>.Get(observer, ThisClass);
    }

    private static RubyValue OnContentsModified(RubyValue self, RubyValue pages)
    {
        Allocator<IPagesObserver>.Get(self).OnContentsModified(new Pages(pages));
        return RubyValue.Nil;
    }

    private static RubyValue OnElementAdded(RubyValue self, RubyValue pages, RubyValue page)
    {
        Allocator<IPagesObserver>.Get(self).OnElementAdded(new Pages(pages), new Page(page));
        return RubyValue.Nil;
    }


    private static RubyValue OnElementRemoved(RubyValue self, RubyValue pages, RubyValue page)
    {
        Allocator<IPagesObserver>.Get(self).OnElementRemoved(new Pages(pages), new Page(page));
        return RubyValue.Nil;
    }
}
