/*
 * Exposes a Ruby scene page through IPage by turning each property read or write into a Ruby
 * method call on the wrapped value at access time, so nothing is cached. Properties that return
 * objects, such as Camera or ShadowInfo, build a new wrapper on every read. Several getters check
 * Sketchup.VersionNumber first. When it lies below a threshold, they pick a different Ruby method
 * or return a fixed value.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal class Page : Entity, IPage
{
    public Page(RubyValue value)
        : base(value)
    {
    }
        

    public string Name
    {
        get
        {
            return (string)RubyApi.Do.rb_funcallv(Value, "name");
        }

        set
        {
            RubyApi.Do.rb_funcallv(Value, "name=", value);
        }
    }

    public bool UseCamera => (bool)RubyApi.Do.rb_funcallv(Value, "use_camera?");

    public ICamera Camera => new Camera(RubyApi.Do.rb_funcallv(Value, "camera"));

    public bool UseHiddenGeometry
    {
        get
        {
            // Below 2010000000 the query goes through use_hidden?, and from that value upward
            // through use_hidden_geometry?. For example, a VersionNumber of 2000000000 takes the
            // first branch.
            if (Sketchup.VersionNumber < 2010000000)
                return (bool)RubyApi.Do.rb_funcallv(Value, "use_hidden?");

            return (bool)RubyApi.Do.rb_funcallv(Value, "use_hidden_geometry?");
        }
    }

    public bool UseHiddenObjects
    {
        get
        {
            // Below the same threshold no Ruby call is made, and the property reports false.
            if (Sketchup.VersionNumber < 2010000000)
                return false;

            return (bool)RubyApi.Do.rb_funcallv(Value, "use_hidden_objects?");
        }
    }

    public IEntity[] HiddenEntities
    {
        get
        {
            var result = RubyApi.Do.rb_funcallv(Value, "hidden_entities");

            // A nil result maps to null rather than to an empty array. Otherwise each element is
            // wrapped through Entity.Create.
            if (result == RubyValue.Nil)
                return null;

            return Array.ConvertAll<RubyValue, IEntity>((RubyValue[])result, Create);
        }
    }

    public bool UseHiddenLayers => (bool)RubyApi.Do.rb_funcallv(Value, "use_hidden_layers?");

    public ILayer[] HiddenLayers
    {
        get
        {
            // Reads the Ruby method named layers. Nil becomes null, and each element is wrapped in
            // a new Layer.
            var result = RubyApi.Do.rb_funcallv(Value, "layers");

            if (result == RubyValue.Nil)
                return null;

            return Array.ConvertAll<RubyValue, ILayer>((RubyValue[])result, x => new Layer(x));
        }
    }

    public ILayerFolder[] HiddenLayerFolders
    {
        get
        {
            // Below 2100000000 no Ruby call is made and the result is null, the same value
            // returned when Ruby gives nil.
            if (Sketchup.VersionNumber < 2100000000)
                return null;

            var result = RubyApi.Do.rb_funcallv(Value, "layer_folders");

            if (result == RubyValue.Nil)
                return null;

            return Array.ConvertAll<RubyValue, ILayerFolder>((RubyValue[])result, x => new LayerFolder(x));
        }
    }

    public bool UseShadowInfo => (bool)RubyApi.Do.rb_funcallv(Value, "use_shadow_info?");

    public IShadowInfo ShadowInfo => new ShadowInfo(RubyApi.Do.rb_funcallv(Value, "shadow_info"));

    public bool UseSectionPlanes => (bool)RubyApi.Do.rb_funcallv(Value, "use_section_planes?");

    public double TransitionTime
    {
        get
        {
            return (double)RubyApi.Do.rb_funcallv(Value, "transition_time");
        }

        set
        {
            RubyApi.Do.rb_funcallv(Value, "transition_time=", value);
        }
    }
}
