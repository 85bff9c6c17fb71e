using System.Diagnostics;
using Eltador.Cad;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Documents;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.Views;
using Eltador.IO;
using Eltador.Ruby;
using Eltador.Sketchup.Plugin;
using Eltador.Sketchup.Plugin.Bootstrapping;
using Eltador.Sketchup.Plugin.SceneManagement;
using Eltador.Sketchup.SketchupApi.NativeImpl;
using Eltador.Sketchup.SketchupApi.Tests;
using Eltador.WorldExport;
using GlmSharp;
using Unity;
using Xunit;

namespace Eltador.Sketchup.Plugin.Tests;

/// <summary>
/// The plug-in started as SketchUp starts it (Bootstrapper, SketchupUiDefinition) on a real Ruby with the
/// SketchUp stand-in, on a model built in Ruby.
/// </summary>
public class PluginTests(SketchupFixture sketchup) : IClassFixture<SketchupFixture>
{
    private IUnityContainer Start()
    {
        sketchup.Eval("""
            Sketchup.instance_variable_set(:@active_model, Sketchup::Model.new('/models/House.skp'))
            model = Sketchup.active_model
            model.entities.add_face([0, 0, 0], [100, 0, 0], [100, 100, 0])
            chair = model.definitions.add('Chair')
            chair.entities.add_face([0, 0, 0], [20, 0, 0], [0, 20, 0])
            model.entities.add_instance(chair, Geom::Transformation.new([1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 5, 6, 7, 1]))
            model.pages.add('Front')
            """);
        var container = new UnityContainer();
        container.RegisterInstance<ILogger>(new EmptyLogger());
        container.RegisterInstance<ILoggerFactory>(new Loggers());
        new Bootstrapper().RegisterTypes(container);
        // The extension's folders, as the host example hands them in.
        container.RegisterInstance<IApplicationDirectories>(new Directories());
        return container;
    }

    [Fact]
    public void Toolbar_extensions_menu_and_context_menu_are_created() => sketchup.Ruby.Run(() =>
    {
        Start().Resolve<SketchupUiDefinition>().CreateToolbar();

        var toolbar = ToolbarItems();
        Assert.StartsWith("Start.Title,LiveUpdates.Title,CameraSync.Title,Objects.Title", toolbar);
        // The store button waits for a licence state that shows the store; the menu has it always.
        Assert.DoesNotContain("BuyEltador.Title", toolbar);
        Assert.Contains("BuyEltador.Title", (string)sketchup.Eval("UI.menu('Extensions').items.grep(UI::Menu).find { |m| m.title == 'Eltador' }.items.compact.map(&:menu_text).join(',')"));
        // "Save as external document" is offered only for one selected component instance.
        Assert.Equal(0, (int)sketchup.Eval("UI.context_menu.items.size"));
        sketchup.Eval("m = Sketchup.active_model; m.selection.add(m.entities.to_a.last)");
        Assert.Equal("Commands.ExternalDocument.Title", (string)sketchup.Eval("UI.context_menu.items.first.menu_text"));
    });

    [Fact]
    public void Scenes_are_views_and_follow_the_pages() => sketchup.Ruby.Run(() =>
    {
        var container = Start();
        var views = container.Resolve<ICadViews>();
        var document = container.Resolve<ICadDocuments>().ActiveDocument;
        var events = new List<string>();
        views.ViewAdded += (_, e) => events.Add("added " + e.View.Name);
        views.ViewRemoved += (_, e) => events.Add("removed " + e.View.Name);
        views.ViewChanged += (_, e) => events.Add($"renamed {e.OldName} to {e.View.Name}");

        Assert.Equal(["Front"], views.GetAllViewsAsync(document).Result.Select(v => v.Name));
        sketchup.Eval("p = Sketchup.active_model.pages.add('Back'); p.name = 'Rear'; Sketchup.active_model.pages.selected_page = p");
        sketchup.Eval("m = Sketchup.active_model; m.pages.erase(m.pages.to_a.first)");
        Assert.Equal(["added Back", "renamed Back to Rear", "removed Front"], events);
        Assert.Equal(["Rear"], views.GetAllViewsAsync(document).Result.Select(v => v.Name));
    });

    [Fact]
    public void Embedded_data_is_kept_in_attribute_dictionaries() => sketchup.Ruby.Run(() =>
    {
        var container = Start();
        var views = container.Resolve<ICadEmbeddedData>().EltadorViews;
        var document = container.Resolve<ICadDocuments>().ActiveDocument;
        var id = Guid.NewGuid();
        var modified = new List<DataObjectsModifiedEventArgs>();
        views.DataObjectsModified += (_, e) => modified.Add(e);

        views.ExecuteOperationsAsync(document, [new SetEmbeddedDataOperation { DataObject = new(new(id, "Scope1"), "{\"name\":\"Front\"}") }]).Wait();
        Assert.Equal("{\"name\":\"Front\"}", (string)sketchup.Eval($"Sketchup.active_model.attribute_dictionary('Eltador.EmbeddedEltadorViews*Scope1')['{id}']"));
        Assert.Equal(id, Assert.Single(Assert.Single(modified).Added).Identifier.Id);
        Assert.Equal("Scope1", views.GetStoredData(document, new(id, "Scope1")).Identifier.Scope);

        views.ExecuteOperationsAsync(document, [new ResetEmbeddedDataOperation()]).Wait();
        Assert.Empty(views.GetAllStoredData(document));
        Assert.Equal(new DataObjectIdentifier(id, "Scope1"), Assert.Single(modified[^1].Removed));
    });

    [Fact]
    public void Start_exports_the_model_and_a_committed_change_updates_it() => sketchup.Ruby.Run(() =>
    {
        var container = Start();
        sketchup.Eval("m = Sketchup.active_model; red = m.materials.add('Red'); red.color = [200, 10, 10]; m.entities.to_a.first.material = red");
        var world = container.Resolve<IModifiableWorldTree>();
        ExportedFace[] Faces() => ((ExportedGeometry)world.RootInstance.Definition.Content).Faces;

        // No renderer is connected here: the session's world is what it sends.
        var session = container.Resolve<ICadRenderingSync>().ExportAndStartLiveSyncAsync(null, CancellationToken.None).Result;
        try
        {
            Assert.Equal("Red", Assert.Single(container.Resolve<IModifiableMaterialsCollection>().CreateSnapshot().Values).MainMaterial.Name);
            Assert.Single(Faces());
            Assert.Contains(world.RootInstance.Definition.SubInstances, i => i.Definition.Content is ExportedGeometry);

            sketchup.Eval("m = Sketchup.active_model; m.start_operation('Face'); m.entities.add_face([0, 0, 0], [0, 100, 0], [0, 0, 100]); m.commit_operation");
            Assert.Equal(2, Faces().Length);
        }
        finally
        {
            session.StopLiveSyncAsync().Wait();
        }
    });

    [Fact]
    public void A_skp_file_is_loaded_through_the_SketchUp_C_API() => sketchup.Ruby.Run(() =>
    {
        var loader = Start().Resolve<ISketchupNativeModelLoader>();
        var file = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.skp");
        try
        {
            File.WriteAllText(file, "skp-standin 1\nv 0 0 0\nv 40 -10 5\n# a chair\nv 20 30 60\n");
            using (var model = loader.LoadModel(file))
            {
                Assert.Equal((new GlmSharp.dvec3(0, -10, 0), new GlmSharp.dvec3(40, 30, 60)), (model.Bounds.Item1, model.Bounds.Item2));
            }

            // A file that is no model is a DocumentLoadException, which the external-document export logs and skips.
            File.WriteAllText(file, "not a model");
            Assert.Equal(SUResult.SU_ERROR_SERIALIZATION, Assert.Throws<DocumentLoadException>(() => loader.LoadModel(file)).Error);
        }
        finally
        {
            File.Delete(file);
        }
    });

    /// <summary>The command with this title in the plug-in's newest Extensions submenu, which shares its commands with the toolbar.</summary>
    private const string Menu = "UI.menu('Extensions').items.grep(UI::Menu).select { |m| m.title == 'Eltador' }.last";

    private RubyValue Command(string title) => sketchup.Eval($"{Menu}.items.compact.find {{ |c| c.menu_text == '{title}' }}");

    /// <summary>The toolbar that holds the newest submenu's first command.</summary>
    private string ToolbarItems() =>
        (string)sketchup.Eval($"ObjectSpace.each_object(UI::Toolbar).find {{ |t| t.items.include?({Menu}.items.first) }}.items.compact.map(&:menu_text).join(',')");

    private static void WaitFor(Func<bool> condition)
    {
        for (var i = 0; !condition() && i < 200; i++)
        {
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void Toolbar_buttons_raise_their_ICad_events_and_Buy_follows_the_licence_state() => sketchup.Ruby.Run(() =>
    {
        var container = Start();
        container.Resolve<SketchupUiDefinition>().CreateToolbar();
        var cad = container.Resolve<ICad>();
        var raised = new System.Collections.Concurrent.ConcurrentQueue<string>();
        cad.CustomObjects.OpenCustomObjectsDialogRequested += (_, _) => raised.Enqueue("Objects");
        cad.Assets.OpenAssetLibraryRequested += (_, _) => raised.Enqueue("AssetLibrary");
        cad.Materials.OpenMaterialLibraryRequested += (_, _) => raised.Enqueue("MaterialLibrary");
        cad.Materials.OpenMaterialEditorRequested += (_, _) => raised.Enqueue("MaterialEditor");
        cad.UploadManagement.OpenUploadManagementDialogRequested += (_, _) => raised.Enqueue("UploadManagement");
        cad.Settings.OpenGeneralSettingsDialogRequested += (_, _) => raised.Enqueue("GeneralSettings");
        cad.FeedbackDialog.OpenFeedbackDialogRequested += (_, _) => raised.Enqueue("Feedback");
        cad.AboutDialog.OpenAboutDialogRequested += (_, _) => raised.Enqueue("About");
        cad.License.OpenUserAreaRequested += (_, _) => raised.Enqueue("UserArea");
        cad.License.OpenEltadorStoreRequested += (_, _) => raised.Enqueue("Store");
        string[] buttons = ["Objects", "AssetLibrary", "MaterialLibrary", "MaterialEditor", "UploadManagement", "GeneralSettings", "Feedback", "About", "UserArea"];

        foreach (var title in ((string)sketchup.Eval($"({Menu}.items.compact.map(&:menu_text) - ['Start.Title', 'LiveUpdates.Title', 'CameraSync.Title', 'BuyEltador.Title']).join(',')")).Split(','))
        {
            RubyApi.Do.rb_funcallv(Command(title), "execute");
        }
        WaitFor(() => raised.Count == buttons.Length);
        Assert.Equal(buttons.Order(), raised.Order());

        // The renderer side tells the licence state: a state without the store adds no button, the first with it adds one.
        cad.License.ConfigureLicenseState(new LicenseState { ShowStore = false });
        Assert.DoesNotContain("BuyEltador.Title", ToolbarItems());
        cad.License.ConfigureLicenseState(new LicenseState { ShowStore = true });
        cad.License.ConfigureLicenseState(new LicenseState { ShowStore = true });
        Assert.Single(ToolbarItems().Split(',').Where(t => t == "BuyEltador.Title"));
        sketchup.Eval($"ObjectSpace.each_object(UI::Toolbar).find {{ |t| t.items.include?({Menu}.items.first) }}.items.compact.last.execute");
        Assert.Equal("Store", raised.Last());
    });

    [Fact]
    public void Live_updates_and_camera_sync_toggles_steer_what_reaches_the_renderer() => sketchup.Ruby.Run(() =>
    {
        var container = Start();
        container.Resolve<SketchupUiDefinition>().CreateToolbar();
        var viewport = new RecordingViewport();
        var session = container.Resolve<ICadRenderingSync>().ExportAndStartLiveSyncAsync(viewport, CancellationToken.None).Result;
        var state = container.Resolve<CurrentRenderingStateProvider>();
        void Flush() => state.CurrentState.LiveViewport.FlushAsync().Wait();
        void MoveCamera(int x) => sketchup.Eval($"Sketchup.active_model.active_view.camera = Sketchup::Camera.new([{x}, -500, 300], [0, 0, 0], [0, 0, 1])");
        int Checked(string title) => (int)RubyApi.Do.rb_funcallv(Command(title), "validation_state");
        try
        {
            // Live updates: the button turns the renderer's live updates off and on; a change committed while they
            // are on is exported again through the observers.
            RubyApi.Do.rb_funcallv(Command("LiveUpdates.Title"), "execute");
            Assert.Equal(0, Checked("LiveUpdates.Title"));
            RubyApi.Do.rb_funcallv(Command("LiveUpdates.Title"), "execute");
            Assert.Equal(8, Checked("LiveUpdates.Title"));
            sketchup.Eval("m = Sketchup.active_model; m.start_operation('Face'); m.entities.add_face([0, 0, 0], [0, 100, 0], [0, 0, 100]); m.commit_operation");
            Flush();
            Assert.Equal([false, true], viewport.LiveUpdatesRequested);
            Assert.Equal(1, viewport.Worlds);
            Assert.Equal(2, ((ExportedGeometry)container.Resolve<IModifiableWorldTree>().RootInstance.Definition.Content).Faces.Length);

            // Camera sync: a camera move reaches the renderer only while the sync is on; switching it on sends the
            // camera of the moment.
            MoveCamera(100);
            RubyApi.Do.rb_funcallv(Command("CameraSync.Title"), "execute");
            MoveCamera(200);
            RubyApi.Do.rb_funcallv(Command("CameraSync.Title"), "execute");
            MoveCamera(300);
            Flush();
            Assert.Equal([true, false], viewport.CameraSyncStates);
            Assert.Equal(2, viewport.Cameras.Count);
        }
        finally
        {
            session.StopLiveSyncAsync().Wait();
        }
    });

    /// <summary>A view from above in which a pixel is an inch: x to the right, y up, the origin in the middle.</summary>
    private void LookFromAbove() => sketchup.Eval("""
        c = Sketchup.active_model.active_view.camera
        c.set([0, 0, 720], [0, 0, -1], [0, 1, 0])
        c.fov = 2 * Math.atan(0.5) * 180 / Math::PI
        """);

    /// <summary>
    /// The host's part of a click with the active tool: the mouse moves to the pixel of a ground point, the button
    /// goes down, and the view is drawn again with the tool then active.
    /// </summary>
    private void Click(int x, int y) => sketchup.Eval($$"""
        m = Sketchup.active_model
        v = m.active_view
        px, py = v.screen_coords([{{x}}, {{y}}, 0]).to_a.first(2).map(&:round)
        m.tools.instance_variable_get(:@tools).last.then { |t| t.onMouseMove(0, px, py, v); t.onLButtonDown(0, px, py, v) }
        m.tools.instance_variable_get(:@tools).last&.draw(v)
        """);

    private const string PlacedInstance = "Sketchup.active_model.entities.to_a.grep(Sketchup::ComponentInstance).last";

    private dvec3 PlacedAt() => new(Array.ConvertAll((RubyValue[])sketchup.Eval($"{PlacedInstance}.transformation.to_a[12, 3]"), v => (double)v));

    [Fact]
    public void A_point_light_is_placed_and_moved_with_the_Eltador_tool() => sketchup.Ruby.Run(() =>
    {
        var container = Start();
        LookFromAbove();
        var objects = container.Resolve<ICadCustomObjects>();
        var selected = new List<SelectedObjectChangedEventArgs>();
        objects.SelectedObjectChanged += (_, e) => selected.Add(e);

        objects.PlaceNewObjectAsync(new SphericalLight { LuminousIntensity = 1000 }).Wait();
        Assert.Equal("Eltador::Tool", (string)sketchup.Eval("Sketchup.active_model.tools.active_tool_name"));
        // Two picks: the start and the light's place. The tool drew the light there before the last one.
        Click(0, 0);
        Assert.True((bool)sketchup.Eval("Sketchup.active_model.active_view.drawn.map(&:first).include?(4)"));
        Click(30, 40);
        Assert.Equal(new dvec3(30, 40, 0), PlacedAt());
        Assert.Equal("Eltador.PointLight", (string)sketchup.Eval($"{PlacedInstance}.definition.name"));
        // The placed light is selected in the edit tool, which the renderer side hears of.
        Assert.Equal(new SphericalLight { LuminousIntensity = 1000 }, selected[^1].CustomObjectData);

        // The edit tool: a click on the light's handle takes it, two more pick its new place.
        Click(30, 40);
        Click(30, 40);
        Click(-50, 10);
        Assert.Equal(new dvec3(-50, 10, 0), PlacedAt());
    });

    [Fact]
    public void A_sound_is_placed_and_its_distances_are_dragged_with_the_Eltador_tool() => sketchup.Ruby.Run(() =>
    {
        var container = Start();
        LookFromAbove();
        var objects = container.Resolve<ICadCustomObjects>();
        Sound sound = null;
        objects.SelectedObjectChanged += (_, e) => sound = (Sound)e.CustomObjectData;

        objects.PlaceNewObjectAsync(new Sound { SoundFilepath = "/sounds/rain.wav", Volume = 40, DistanceAtFullVolume = 1, DistanceAtZeroVolume = 5 }).Wait();
        Click(0, 0);
        Click(0, 0);
        Assert.Equal("Eltador.SoundSource rain.wav", (string)sketchup.Eval($"{PlacedInstance}.definition.name"));

        // The full-volume handle lies on +y at 1 m (39.4 in), the zero-volume handle on -y at 5 m (196.9 in).
        Click(0, 39);
        Click(0, 79);
        Assert.Equal((2.0, 5.0), (Math.Round(sound.DistanceAtFullVolume, 1), Math.Round(sound.DistanceAtZeroVolume, 1)));
        // Pulled inside the full-volume distance, the zero-volume distance takes it along.
        Click(0, -197);
        Click(0, -39);
        Assert.Equal((1.0, 1.0), (Math.Round(sound.DistanceAtFullVolume, 1), Math.Round(sound.DistanceAtZeroVolume, 1)));
    });

    /// <summary>The numbers of a Ruby array, as text: a Float that is no immediate value would not outlive Ruby's collector in a .NET array.</summary>
    private double[] Numbers(string array) =>
        Array.ConvertAll(((string)sketchup.Eval($"({array}).join(' ')")).Split(' '), v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture));

    [Fact]
    public void A_click_on_another_light_turns_the_edit_tool_to_it() => sketchup.Ruby.Run(() =>
    {
        var container = Start();
        LookFromAbove();
        var objects = container.Resolve<ICadCustomObjects>();
        foreach (var x in new[] { -50, 50 })
        {
            objects.PlaceNewObjectAsync(new SphericalLight { LuminousIntensity = 1000 }).Wait();
            Click(x, -50);
            Click(x, -50);
        }

        // A click beside the second light's handle, on the first light, turns the edit tool to the first light;
        // three more take its handle and move it.
        Click(-50, -50);
        Click(-50, -50);
        Click(-50, -50);
        Click(-80, -50);
        Assert.Equal(new dvec3(-80, -50, 0), new dvec3(Numbers("Sketchup.active_model.entities.to_a.grep(Sketchup::ComponentInstance)[1].transformation.to_a[12, 3]")));
    });

    /// <summary>
    /// Each light with the picks that place it (a targeted light's centre, then its target), the picks that take
    /// its own handle and drag it, and what that changes, read from the light or its instance's transformation.
    /// </summary>
    public static TheoryData<CustomObject, (int, int)[], (int, int)[], Func<CustomObject, double[], double>, double> LightHandles => new()
    {
        // Aimed at (100, 0), the spot light's target is then where its axis meets the wall at x = 200; the beam
        // handle stands above that target.
        { new SpotLight { LuminousIntensity = 1000, BeamAngle = Math.PI / 2 }, [(0, 0), (0, 0), (0, 0), (100, 0)], [(277, 0), (238, 0)], (l, _) => Math.Round(((SpotLight)l).BeamAngle * 180 / Math.PI), 60 },
        // A size handle on the light's x axis (here the model's y axis); the far end stays put.
        { new DiskLight { LightSourceRadius = 0.5 }, [(0, 0), (0, 0), (0, 0), (100, 0)], [(0, 20), (0, 60)], (l, _) => Math.Round(((DiskLight)l).LightSourceRadius, 2), 1.01 },
        { new RectangularLight { Width = 1, Length = 1 }, [(0, 0), (0, 0), (0, 0), (100, 0)], [(0, 20), (0, 60)], (l, _) => Math.Round(((RectangularLight)l).Width, 2), 2.02 },
        // A rotation handle: 100 pixels to the left turn the light 0.75 rad about its axis to the target.
        { new IesLight { LuminousIntensity = 1000 }, [(0, 0), (0, 0), (0, 0), (100, 0)], [(0, 15), (-100, 15)], (_, t) => Math.Round(Math.Atan2(t[2], t[1]), 2), 0.75 },
        // The linear light has a place only; its yaw handle turns it about the model's z axis.
        { new LinearLight { LuminousIntensity = 1000, Length = 1 }, [(0, 0), (0, 0)], [(15, 0), (-85, 0)], (_, t) => Math.Round(Math.Atan2(t[1], t[0]), 2), 0.75 },
    };

    [Theory]
    [MemberData(nameof(LightHandles))]
    public void A_light_is_placed_and_its_own_handle_dragged_with_the_Eltador_tool(CustomObject light, (int, int)[] picks, (int, int)[] drag, Func<CustomObject, double[], double> measure, double expected) => sketchup.Ruby.Run(() =>
    {
        var container = Start();
        LookFromAbove();
        // A wall that the targeted lights' axes meet.
        sketchup.Eval("Sketchup.active_model.entities.add_face([200, -300, -300], [200, 300, -300], [200, 300, 300], [200, -300, 300])");
        var objects = container.Resolve<ICadCustomObjects>();
        CustomObject data = null;
        objects.SelectedObjectChanged += (_, e) => data = e.CustomObjectData;

        objects.PlaceNewObjectAsync(light).Wait();
        foreach (var (x, y) in picks)
        {
            Click(x, y);
        }
        Assert.Equal(light, data);
        foreach (var (x, y) in drag)
        {
            Click(x, y);
        }
        Assert.Equal(expected, measure(data, Numbers($"{PlacedInstance}.transformation.to_a")));
    });

    /// <summary>SketchUp's main loop: its timers run the work that comes from other threads.</summary>
    private void PumpTimersUntil(Func<bool> done)
    {
        for (var i = 0; !done() && i < 1200; i++)
        {
            sketchup.Eval("UI.fire_timers");
            Thread.Sleep(50);
        }
    }

    /// <summary>
    /// The plug-in's renderer connection as its start opens it: the renderer host (under Wine, in a prefix of this
    /// project's own) starts the proxy plug-in on the plug-in's ICad. Runs the test, then closes the connection.
    /// </summary>
    private void WithRenderer(IUnityContainer container, Action test)
    {
        Environment.SetEnvironmentVariable("WINEPREFIX", Path.Combine(Path.GetTempPath(), "eltador-wine-sketchup-plugin"));
        var consumer = container.Resolve<ICadConsumer>();
        var startup = consumer.StartupAsync(container.Resolve<ICad>());
        PumpTimersUntil(() => startup.IsCompleted);
        try
        {
            startup.Wait();
            test();
        }
        finally
        {
            var shutdown = consumer.ShutdownAsync(ConsumerShutdownReason.CadClosed);
            PumpTimersUntil(() => shutdown.IsCompleted);
        }
    }

    /// <summary>
    /// Closes the renderer side's window of this title as a user would, or in a file dialog chooses the file; false when
    /// none shows.
    /// </summary>
    private bool CloseWindow(string title, params string[] file)
    {
        var closer = Process.Start(new ProcessStartInfo("wine", [Path.Combine(AppContext.BaseDirectory, "close_dialog.exe"), title, .. file])
        {
            Environment = { ["WINEDEBUG"] = "-all" },
        });
        PumpTimersUntil(() => closer.HasExited);
        return closer.ExitCode == 0;
    }

    [Fact]
    public void Start_runs_into_the_licence_check_on_the_renderer_side() => sketchup.Ruby.Run(() =>
    {
        var container = Start();
        container.Resolve<SketchupUiDefinition>().CreateToolbar();
        var license = container.Resolve<SketchupLicense>();
        var states = new System.Collections.Concurrent.ConcurrentQueue<LicenseState>();
        license.LicenseStateChanged += (_, _) => states.Enqueue(license.LicenseState);
        WithRenderer(container, () =>
        {
            // The renderer side tells the licence state from its connection's thread; the store button comes on SketchUp's.
            PumpTimersUntil(() => ToolbarItems().Contains("BuyEltador.Title"));
            Assert.Contains("BuyEltador.Title", ToolbarItems());

            // No licence passes: the licence error dialog opens, starting is no longer available, nothing runs.
            RubyApi.Do.rb_funcallv(Command("Start.Title"), "execute");
            Assert.True(CloseWindow(Localization.Licensing.LicenseWindow_Title));
            PumpTimersUntil(() => !states.Last().IsFeatureStartEltadorAvailable);
            Assert.False(states.Last().IsFeatureStartEltadorAvailable);
            Assert.False(container.Resolve<CurrentRenderingStateProvider>().CurrentState.IsRunning);
        });
    });

    [Theory]
    [InlineData("Objects.Title", "Objects.Title")]
    [InlineData("AssetLibrary.Title", "Library.Title")]
    // The material library's service is not reachable from the renderer host: its access error is the window it opens.
    [InlineData("MaterialLibrary.Title", "Library.AccessError.Title")]
    [InlineData("UploadManagement.Title", "Uploads")]
    [InlineData("GeneralSettings.Title", "GeneralSettings.Title")]
    [InlineData("Feedback.Title", "Feedback.Title")]
    [InlineData("About.Title", "About.Title: SketchUp")]
    [InlineData("UserArea.Title", "Account")]
    public void A_toolbar_command_opens_its_window_on_the_renderer_side(string command, string window) => sketchup.Ruby.Run(() =>
    {
        var container = Start();
        container.Resolve<SketchupUiDefinition>().CreateToolbar();
        WithRenderer(container, () =>
        {
            RubyApi.Do.rb_funcallv(Command(command), "execute");
            Assert.True(CloseWindow(window));
        });
    });

    [Fact]
    public void Save_as_external_document_saves_the_component_in_the_file_chosen_on_the_renderer_side() => sketchup.Ruby.Run(() =>
    {
        var container = Start();
        container.Resolve<SketchupUiDefinition>().CreateToolbar();
        string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Chair.skp");
        WithRenderer(container, () =>
        {
            // A right click on the chair (this plug-in's entry is the last); its save dialog opens on the renderer side
            // (Wine's drive Z: is the root).
            sketchup.Eval("m = Sketchup.active_model; m.selection.add(m.entities.to_a.last); UI.context_menu.items.last.execute");
            Assert.True(CloseWindow("Commands.ExternalDocument.Title", "Z:" + file.Replace('/', '\\')));
            PumpTimersUntil(() => File.Exists(file) && sketchup.Eval("Sketchup.active_model.definitions.first.attribute_dictionary('Eltador.Proxy')") != RubyValue.Nil);
        });

        Assert.Equal("skp-standin 1\nv 0.0 0.0 0.0\nv 20.0 0.0 0.0\nv 0.0 20.0 0.0\n", File.ReadAllText(file));
        // The component now stands for the saved document: its box and the document's name.
        Assert.Equal(12, (int)sketchup.Eval("Sketchup.active_model.definitions.first.entities.to_a.grep(Sketchup::Edge).size"));
        Assert.Equal("Z:" + file.Replace('/', '\\'), (string)sketchup.Eval("Sketchup.active_model.definitions.first.attribute_dictionary('Eltador.Proxy')['FileName']"));
    });

    /// <summary>
    /// The request carries the model's current material, but the renderer side's editor loads a material on a
    /// selection only, so it opens untitled: its request is seen in the renderer host's log.
    /// </summary>
    [Fact]
    public void The_material_editor_request_reaches_the_renderer_side() => sketchup.Ruby.Run(() =>
    {
        var container = Start();
        sketchup.Eval("m = Sketchup.active_model; m.materials.current = m.materials.add('Red')");
        container.Resolve<SketchupUiDefinition>().CreateToolbar();
        WithRenderer(container, () =>
        {
            var logs = new DirectoryInfo(Path.Combine(Environment.GetEnvironmentVariable("WINEPREFIX"), "drive_c/users", Environment.UserName, "Temp/Eltador"));
            int Requests() => System.Text.RegularExpressions.Regex.Count(File.ReadAllText(logs.GetFiles("RendererHost_*.log").MaxBy(f => f.LastWriteTimeUtc).FullName), "Cad_Materials_OpenMaterialEditorRequested");
            var before = Requests();
            RubyApi.Do.rb_funcallv(Command("MaterialEditor.Title"), "execute");
            PumpTimersUntil(() => Requests() > before);
            Assert.Equal(before + 1, Requests());
        });
    });

    /// <summary>The renderer's live viewport: records what the plug-in sends.</summary>
    private sealed class RecordingViewport : ILiveViewport
    {
        public readonly List<Camera> Cameras = [];
        public readonly List<bool> CameraSyncStates = [];
        public readonly List<bool> LiveUpdatesRequested = [];
        public int Worlds;

        public Task InitializeContextAsync(ViewportContext context, ViewContent content, bool forceUpdate = true) => Task.CompletedTask;
        public Task<IExportProgress> StartExportAsync() => Task.FromResult<IExportProgress>(null);
        public Task SetWorldAsync(IFlatWorldHandle world) { Worlds++; return Task.CompletedTask; }
        public Task FinishExportAsync() => Task.CompletedTask;
        public Task SetCameraAsync(Camera camera) { Cameras.Add(camera); return Task.CompletedTask; }
        public Task SetCameraSyncStateAsync(bool isActive) { CameraSyncStates.Add(isActive); return Task.CompletedTask; }
        public Task SetSunPositionAsync(SunPosition sunPosition) => Task.CompletedTask;
        public Task SetGlobalSectionPlanesAsync(GlobalSectionPlanes globalSectionPlanes) => Task.CompletedTask;
        public Task SetViewportResolutionAsync(int pixelWidth, int pixelHeight) => Task.CompletedTask;
        public Task<ViewportSnapshot> CaptureCurrentViewportAsync() => Task.FromResult<ViewportSnapshot>(null);
        public Task SetBimTrackIssueTransformationAsync(dmat4 transformation) => Task.CompletedTask;
        public Task SetAreLiveUpdatesRequestedAsync(bool areLiveUpdatesRequested) { LiveUpdatesRequested.Add(areLiveUpdatesRequested); return Task.CompletedTask; }
        public Task SetAreLiveUpdatesBlockedByCadAsync(bool areLiveUpdatesBlockedByCad) => Task.CompletedTask;
    }

    private sealed class Loggers : ILoggerFactory
    {
        public LogLevel GlobalLogLevel { get; set; }
        public ILogger CreateLogger(string name) => new EmptyLogger();
    }

    private sealed class Directories : IApplicationDirectories
    {
        public string RootPath => AppContext.BaseDirectory;
        public string PathToRendererBinaries => AppContext.BaseDirectory;
        public string PathToRendererTextures => AppContext.BaseDirectory;
        public string LocalizationBaseDir => AppContext.BaseDirectory;
        public string EltadorStandaloneHostLauncherDir => AppContext.BaseDirectory;
        public string AssetConverterGltfExe => null;
    }
}
