/*
 * Each test runs on the Ruby thread through sketchup.Ruby.Run, uses sketchup.Eval to build or
 * change state in Ruby, and checks the result through the .NET interfaces. Some tests go the other
 * way: they drive .NET objects and check the Ruby side. Tests that call NewModel first replace
 * Sketchup's active model, so they start from an empty model. Observer tests attach recorder
 * objects, trigger Ruby calls and assert the order of callbacks. UI tests register commands and
 * timers and then invoke them from Ruby.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.RubyImpl.UI;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;
using Xunit;
using RubySketchup = Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup.Sketchup;

namespace Eltador.Sketchup.SketchupApi.Tests;

/// <summary>
/// The SketchUp API over Ruby (RubyImpl) on a real libruby: a model is built in Ruby through the stand-in
/// of SketchUp's Ruby API and read, changed and observed through the .NET interfaces.
/// </summary>
public class RubyImplTests(SketchupFixture sketchup) : IClassFixture<SketchupFixture>
{
    private IModel NewModel()
    {
        sketchup.Eval("Sketchup.instance_variable_set(:@active_model, Sketchup::Model.new('/models/House.skp'))");
        return new RubySketchup().ActiveModel;
    }

    [Fact]
    public void Model_built_in_ruby_is_read_through_the_api() => sketchup.Ruby.Run(() =>
    {
        var model = NewModel();
        sketchup.Eval("""
            model = Sketchup.active_model
            red = model.materials.add('Red')
            red.color = [200, 10, 10]
            model.materials.add('Glass').alpha = 0.5
            floor = model.entities.add_face([0, 0, 0], [2, 0, 0], [2, 2, 0])
            floor.material = red
            floor.attribute_dictionary('Eltador', true)['asset'] = 'lamp'
            model.entities.add_face([0, 0, 0], [0, 1, 0], [0, 0, 1]).back_material = model.materials.at(1)
            chair = model.definitions.add('Chair')
            chair.entities.add_face([0, 0, 0], [1, 0, 0], [0, 1, 0])
            model.entities.add_instance(chair, Geom::Transformation.new([1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 5, 6, 7, 1]))
            model.active_view.camera.set([10, 0, 2], [-1, 0, 0], [0, 0, 1])
            model.pages.add('Front')
            model.attribute_dictionary('Eltador', true)['version'] = '3'
            """);

        Assert.Equal("House", model.Title);
        // The faces are expected in the order they were added, so faces[0] is the red floor and
        // faces[1] is the triangle that has only a back material.
        var faces = model.Entities.ToArray().OfType<IFace>().ToArray();
        Assert.Equal(2, faces.Length);
        Assert.Equal("Red", faces[0].Material.Name);
        // The color was set with three components, and alpha is expected to come back as 255.
        Assert.Equal(new gvec4<byte>(200, 10, 10, 255), faces[0].Material.Color);
        // The floor's points (0,0,0), (2,0,0), (2,2,0) give the edge cross product (2,0,0) x
        // (2,2,0) = (0,0,4), which normalises to (0,0,1).
        Assert.Equal(new dvec3(0, 0, 1), faces[0].Normal);
        Assert.True(faces[0].Layer.IsLayerZero);
        Assert.Null(faces[1].Material);
        Assert.Equal("Glass", faces[1].BackMaterial.Name);
        Assert.Equal(["Red", "Glass"], model.Materials.GetAllMaterials().Select(m => m.Name));
        // Glass, at index 1, was given alpha 0.5 in Ruby.
        Assert.True(model.Materials.GetAllMaterials()[1].UsesAlpha);

        var instance = model.Entities.ToArray().OfType<IComponentInstance>().Single();
        Assert.Equal("Chair", instance.Definition.Name);
        // The Ruby array puts 5, 6, 7 at elements 12 to 14, and these are expected in the matrix's
        // m30, m31 and m32.
        Assert.Equal(new dvec3(5, 6, 7), new dvec3(instance.Transformation.m30, instance.Transformation.m31, instance.Transformation.m32));
        Assert.IsAssignableFrom<IComponentDefinition>(instance.Definition.Entities.Parent);
        Assert.Equal(instance, instance.Definition.GetInstances().Single());
        Assert.Equal(instance.Definition, model.GetDefinitionOfEntity(instance));

        var page = model.Pages.ToArray().Single();
        Assert.Equal("Front", page.Name);
        // One page was added, and it is expected to be the selected one; its eye (10,0,2) comes
        // from the camera that was set before the page was added.
        Assert.Equal(page, model.Pages.SelectedPage);
        Assert.Equal(new dvec3(10, 0, 2), page.Camera.Eye);
        Assert.Equal(new dvec3(-1, 0, 0), model.ActiveView.Camera.Direction);

        Assert.Equal("3", model.AttributeDictionary("Eltador")["version"]);
        // A name that is not present gives null here, because this overload creates no dictionary.
        Assert.Null(model.AttributeDictionary("Missing"));
        Assert.Equal(["Eltador"], faces[0].AttributeDictionaries.Select(d => d.Name));
        // An entity with no dictionaries gives null, not an empty sequence.
        Assert.Null(faces[1].AttributeDictionaries);
        // Writes through an existing dictionary (create false) and through a new one (create
        // true); Ruby then reads both back and joins them as "sofa,plant", which shows that the
        // writes reach the Ruby objects.
        faces[0].AttributeDictionary("Eltador", false)["asset"] = "sofa";
        faces[1].AttributeDictionary("Eltador", true)["asset"] = "plant";
        Assert.Equal("sofa,plant", (string)sketchup.Eval("Sketchup.active_model.entities.to_a.first(2).map { |f| f.attribute_dictionary('Eltador')['asset'] }.join(',')"));
    });

    /// <summary>
    /// Records callback names in order, together with the entities passed in. OnElementRemoved
    /// compares the removed key with Entities[0], so an add must have been recorded before it.
    /// </summary>
    private sealed class Recorder : IEntitiesObserver, IEntityObserver
    {
        public List<string> Events { get; } = [];
        public List<IEntity> Entities { get; } = [];
        public void OnElementAdded(IEntities model, IEntity entity) { Events.Add("added"); Entities.Add(entity); }
        public void OnElementModified(IEntities model, IEntity entity) => Events.Add("modified");
        public void OnElementRemoved(IEntities model, EntityId key) => Events.Add("removed " + (key.Value == Entities[0].Id.Value));
        public void OnEraseEntities(IEntities model) => Events.Add("erased all");
        public void OnChangeEntity(IEntity entity) { Events.Add("changed"); Entities.Add(entity); }
        public void OnEraseEntity(IEntity entity) { Events.Add("erased"); Entities.Add(entity); }
    }

    [Fact]
    public void Observers_fire_into_dotnet_with_the_nearest_wrapper() => sketchup.Ruby.Run(() =>
    {
        var model = NewModel();
        var recorder = new Recorder();
        model.Entities.AddObserver(recorder);

        // A Ruby subclass of Face is wrapped as a face: its nearest ancestor with a wrapper.
        sketchup.Eval("""
            class LitFace < Sketchup::Face; end
            model = Sketchup.active_model
            model.entities.send(:add, LitFace.new(model, model, [[0, 0, 0], [1, 0, 0], [0, 1, 0]]))
            """);
        // At this point only the add callback has fired, so Entities holds exactly the LitFace.
        var face = Assert.IsAssignableFrom<IFace>(Assert.Single(recorder.Entities));
        face.AddObserver((IEntityObserver)recorder);

        sketchup.Eval("Sketchup.active_model.entities.to_a.first.changed");
        sketchup.Eval("Sketchup.active_model.entities.erase_entities(Sketchup.active_model.entities.to_a)");
        // The entity observer's "erased" is expected before the collection's "removed", and the
        // removed key matches the face's Id.
        Assert.Equal(["added", "changed", "erased", "removed True"], recorder.Events);
        // An erased entity comes as a stand-in that only knows that it is deleted.
        var erased = recorder.Entities[^1];
        Assert.True(erased.IsDeleted);
        // Reading Id on the erased entity throws, yet the entity is still equal to the face
        // wrapper captured earlier.
        Assert.Throws<ObjectDisposedException>(() => erased.Id);
        Assert.Equal(face, erased);
    });

    /// <summary>
    /// Implements both interfaces with empty bodies, so the test can check that each Ruby-side
    /// adapter exposes only the callbacks of its own interface.
    /// </summary>
    private sealed class AppAndCommonObserver : IAppObserver, ICommonObserver
    {
        public void OnActivateModel(IModel model) { }
        public void OnNewModel(IModel model) { }
        public void OnOpenModel(IModel model) { }
        public void OnQuit() { }
        public void OnObserverAttached() { }
        public void OnRenderInstancesUpdated(EntityId modelId, string pluginName, IComponentDefinition definition) { }
    }

    [Fact]
    public void App_and_common_observers_answer_only_their_own_callbacks() => sketchup.Ruby.Run(() =>
    {
        // Defines a minimal Common module that keeps the last object passed to add_observer, so
        // the test can inspect that adapter.
        sketchup.Eval("module Common; def self.add_observer(o) = (@observer = o; true); def self.observer = @observer; end");
        var host = new RubySketchup();
        var observer = new AppAndCommonObserver();
        host.AddObserver((IAppObserver)observer);
        host.AddObserver((ICommonObserver)observer);
        sketchup.Eval("UI.fire_timers");

        // The app adapter is the last entry in Sketchup's @observers and must not answer the
        // common callback; the next assertion checks the reverse.
        Assert.False((bool)sketchup.Eval("Sketchup.instance_variable_get(:@observers).last.respond_to?(:on_render_instances_updated)"));
        Assert.False((bool)sketchup.Eval("Common.observer.respond_to?(:onQuit)"));
    });

    [Fact]
    public void Toolbar_menu_and_timer_commands_run_dotnet_code() => sketchup.Ruby.Run(() =>
    {
        var ui = new UiFactory();
        var toolbar = ui.CreateToolbar("Eltador");
        var start = ui.CreateCommand("Start");
        var started = 0;
        var running = false;
        start.Executed += (_, _) => started++;
        // The checked state follows the local running flag each time availability is queried.
        start.CheckAvailability += (_, e) => e.IsChecked = running;
        start.ToolTip = "Start the renderer";
        toolbar.AddItem(start);
        toolbar.Show();
        ui.GetMenu("Extensions").AddSubmenu("Eltador").AddItem(start);
        ui.AddContextMenuHandler(menu => menu.AddItem(start));

        Assert.True(toolbar.IsVisible);
        // The Ruby command object behind the .NET command, used below to call execute and
        // validation_state directly.
        var command = ((IRubyInstance)start).Value;
        // With running false the submenu item reports 0; once running is true the same query gives
        // 8.
        Assert.Equal(0, (int)sketchup.Eval("UI.menu('Extensions').items.first.items.first.validation_state"));
        RubyApi.Do.rb_funcallv(command, "execute");
        running = true;
        Assert.Equal(8, (int)RubyApi.Do.rb_funcallv(command, "validation_state"));
        Assert.Equal("Start the renderer", (string)sketchup.Eval("UI.context_menu.items.first.tooltip"));
        // Only the single direct execute call counts; adding the command to menus does not run it.
        Assert.Equal(1, started);

        var ticks = 0;
        new RubySketchup().RegisterTimer(() => ticks++, TimeSpan.FromSeconds(0.5));
        // Each fire_timers call runs the registered timer once, without waiting for the 0.5 s
        // interval, so two calls give 2 ticks.
        sketchup.Eval("UI.fire_timers; UI.fire_timers");
        Assert.Equal(2, ticks);
    });
}
