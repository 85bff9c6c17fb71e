/*
 * Wraps a model's Ruby pages collection. Calls that can yield nil (parent, add and selected_page)
 * return null instead of a wrapper. ToArray rebuilds its page wrappers from Ruby on every call.
 * Observers are registered through the Ruby objects that PagesObserver supplies.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal class Pages : Entity, IPages
{
    /// <summary>
    /// Converted to a RubyId once and reused by every ToArray call, while the other methods pass
    /// method names as strings.
    /// </summary>
    static readonly RubyId IdToArray = "to_a";

    public Pages(RubyValue value)
        : base(value)
    {
    }

    public IModel Parent
    {
        get
        {
            var result = RubyApi.Do.rb_funcallv(Value, "parent");

            if (result == RubyValue.Nil)
                return null;

            return new Model(result);
        }
    }

    public IPage[] ToArray()
    {
        return Array.ConvertAll<RubyValue, IPage>((RubyValue[])RubyApi.Do.rb_funcallv(Value, IdToArray), x => new Page(x));
    }

    public void AddObserver(IPagesObserver observer)
    {
        // AddObserver and RemoveObserver both obtain the Ruby object through
        // PagesObserver.GetRubyValue, whose first call also defines the Ruby observer class.
        var observerValue = PagesObserver.GetRubyValue(observer);
        RubyApi.Do.rb_funcallv(Value, "add_observer", observerValue);
    }


    public void RemoveObserver(IPagesObserver observer)
    {
        var observerValue = PagesObserver.GetRubyValue(observer);
        RubyApi.Do.rb_funcallv(Value, "remove_observer", observerValue);
    }

    public IPage AddPage(string name)
    {
        var result = RubyApi.Do.rb_funcallv(Value, "add", name);

        if (result == RubyValue.Nil)
            return null;

        return new Page(result);
    }

    public bool ErasePage(IPage page)
    {
        // The page must be a RubyInstance so that its Ruby value can be passed to erase. Any other
        // IPage implementation fails this cast.
        return (bool)RubyApi.Do.rb_funcallv(Value, "erase", ((RubyInstance)page).Value);
    }

    public IPage SelectedPage
    {
        get
        {
            var result = RubyApi.Do.rb_funcallv(Value, "selected_page");

            if (result == RubyValue.Nil)
                return null;

            return new Page(result);
        }

        set
        {
            // The setter accepts only the Page class, which is narrower than the RubyInstance cast
            // in ErasePage.
            RubyApi.Do.rb_funcallv(Value, "selected_page=", ((Page)value).Value);
        }
    }
}
