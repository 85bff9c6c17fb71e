using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.Views;
using Eltador.IO;
using Eltador.Sketchup.Plugin;
using Eltador.Sketchup.Plugin.Bootstrapping;
using Eltador.Sketchup.Plugin.SceneManagement;
using Eltador.Sketchup.SketchupApi.NativeImpl;
using Eltador.Sketchup.SketchupApi.Tests;
using Eltador.WorldExport;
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
        new Bootstrapper().RegisterTypes(container);
        // The extension's folders, as the host example hands them in.
        container.RegisterInstance<IApplicationDirectories>(new Directories());
        return container;
    }

    [Fact]
    public void Toolbar_extensions_menu_and_context_menu_are_created() => sketchup.Ruby.Run(() =>
    {
        Start().Resolve<SketchupUiDefinition>().CreateToolbar();

        var toolbar = (string)sketchup.Eval("ObjectSpace.each_object(UI::Toolbar).find { |t| t.name == 'Eltador' }.items.compact.map(&:menu_text).join(',')");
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
