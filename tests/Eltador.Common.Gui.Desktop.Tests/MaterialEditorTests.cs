using System.Reflection;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Gui.Materials;
using Eltador.Materials;
using Unity;
using Xunit;

namespace Eltador.Common.Gui.Desktop.Tests;

/// <summary>
/// The material editor loads the material the user selects in the host, which enables its panels and its export:
/// its save dialog offers material packages, and the licence refusal of the exchangeable export is shown as a failed export.
/// </summary>
public class MaterialEditorTests(GuiHost host)
{
    [Fact]
    public async Task TheMaterialSelectedInTheHostIsLoadedIntoTheEditor()
    {
        var dialogs = DispatchProxy.Create<IInteractionProvider, Dialogs>();
        var editor = host.Ui.Invoke(() => host.Container.CreateChildContainer().RegisterInstance(dialogs).Resolve<MaterialEditorViewModel>());
        var exportRequeried = false;
        host.Ui.Invoke(() => editor.ExportCommand.CanExecuteChanged += (_, _) => exportRequeried = true);
        Assert.False(editor.MaterialEditingEnabled);

        host.Cad.HostMaterials.Select(new HostMaterial());
        await WhileAsync(() => !editor.MaterialEditingEnabled);

        Assert.Equal(("Brick", true), (editor.MaterialName, editor.MaterialEditingEnabled));
        host.Ui.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        Assert.True(exportRequeried && host.Ui.Invoke(() => editor.ExportCommand.CanExecute(null)));

        // Under Wine 8, the licence refusal, thrown out of the runtime's type initializer, leaves a stale exception frame
        // on its thread, and that thread's next exception in native code then overflows its stack: the export runs on a
        // thread of its own, so the shared UI thread stays usable for the other tests.
        var export = new Thread(() => editor.ExportCommand.Execute(null));
        export.Start();
        export.Join();
        var shown = (Dialogs)(object)dialogs;
        Assert.Equal("Supported Material File (*.matpkg;*.matpkg)|*.matpkg;*.matpkg", shown.Filter);
        Assert.Equal(Localization.MaterialEditor.Material_ExportFailed_Title, shown.Acknowledged);
    }

    /// <summary>
    /// A material the editor has no type for (ArchiCAD's glass) leaves editing off; the next material is edited as usual,
    /// and its edit is written back to the host when the user selects another material.
    /// </summary>
    [Fact]
    public async Task AMaterialTheEditorCannotShowLeavesEditingOff_AndTheNextOneIsEditedAndWrittenBack()
    {
        var editor = host.Ui.Invoke(() => host.Container.CreateChildContainer().Resolve<MaterialEditorViewModel>());
        var glass = new RecordingMaterial("Glass", new GlassMaterial
        {
            Albedo = new ColorAlbedoSettings { Color = MaterialConstants.AlbedoColorFallback },
            Reflection = new BasicReflectionSettings { Roughness = MaterialConstants.FallbackRoughnessSettings, Specular = MaterialConstants.SpecularFallback },
            Transparency = new AlphaTransparencySettings { Opacity = 0.2 }
        });
        var brick = new RecordingMaterial("Brick", new DefaultMaterial { Albedo = new ColorAlbedoSettings { Color = MaterialConstants.AlbedoColorFallback }, Reflection = MaterialConstants.FallbackReflectionSettings });

        host.Cad.HostMaterials.Select(glass);
        await WhileAsync(() => editor.MaterialName != "Glass" || editor.MaterialEditingEnabled);
        Assert.Equal(("Glass", false), (editor.MaterialName, editor.MaterialEditingEnabled));

        host.Cad.HostMaterials.Select(brick);
        await WhileAsync(() => editor.MaterialName != "Brick" || !editor.MaterialEditingEnabled);
        host.Ui.Invoke(() => editor.Type.ActiveValue = EltadorMaterialType.CLEARCOAT);
        Assert.True(editor.HasChanges);

        host.Cad.HostMaterials.Select(glass);
        await WhileAsync(() => brick.Written == null);
        Assert.IsType<ClearcoatMaterial>(brick.Written);
        Assert.Null(glass.Written);
    }

    /// <summary>
    /// Frosted glass at full opacity keeps its glass, tint and refraction when another setting of the material is edited.
    /// </summary>
    [Fact]
    public async Task FrostedGlassAtFullOpacityKeepsItsTransparencyWhenTheRoughnessIsEdited()
    {
        var editor = host.Ui.Invoke(() => host.Container.CreateChildContainer().Resolve<MaterialEditorViewModel>());
        var window = new RecordingMaterial("Window", new DefaultMaterial
        {
            Albedo = new ColorAlbedoSettings { Color = MaterialConstants.AlbedoColorFallback },
            Reflection = MaterialConstants.FallbackReflectionSettings,
            Transparency = new FrostedGlassTransparencySettings { Opacity = 1.0, TintColor = new GlmSharp.dvec3(0.5, 0.75, 1), RefractiveIndex = 1.3 }
        });

        host.Cad.HostMaterials.Select(window);
        await WhileAsync(() => editor.MaterialName != "Window" || !editor.MaterialEditingEnabled);
        host.Ui.Invoke(() => editor.ReflectiveProperties.Roughness.ActiveValue = 0.25);
        host.Cad.HostMaterials.Select(null);
        await WhileAsync(() => window.Written == null);

        var transparency = Assert.IsType<FrostedGlassTransparencySettings>(Assert.IsType<DefaultMaterial>(window.Written).Transparency);
        Assert.Equal((1.0, 1.3), (transparency.Opacity, transparency.RefractiveIndex), new ToleranceComparer());
    }

    private static async Task WhileAsync(Func<bool> condition)
    {
        for (var end = DateTime.Now.AddSeconds(10); condition() && DateTime.Now < end;)
        {
            await Task.Delay(50);
        }
    }

    private sealed class ToleranceComparer : IEqualityComparer<(double, double)>
    {
        public bool Equals((double, double) x, (double, double) y) => Math.Abs(x.Item1 - y.Item1) < 1e-6 && Math.Abs(x.Item2 - y.Item2) < 1e-6;
        public int GetHashCode((double, double) obj) => 0;
    }

    /// <summary>A host material that keeps what the editor writes into it.</summary>
    private sealed class RecordingMaterial(string name, Material material) : ICadMaterial
    {
        public Material Written { get; private set; }
        public ICadDocument Document => null;
        public string Name => name;
        public Cad.Materials.MaterialPreview Preview => new() { MaterialType = MaterialType.Default, Color = GlmSharp.dvec3.Ones };
        public Task<Material> ReadAsync(TextureSourceOption textureSourceOption = TextureSourceOption.Default) => Task.FromResult(material);
        public Task WriteAsync(Material data)
        {
            Written = data;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The user names a file in the save dialog; the filter offered and the title acknowledged are kept.
    /// </summary>
    public class Dialogs : DispatchProxy
    {
        public string Filter { get; private set; }
        public string Acknowledged { get; private set; }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            switch (targetMethod.Name)
            {
                case nameof(IInteractionProvider.RequestFileWritePath):
                    Filter = (string)args[0];
                    return Path.Combine(Path.GetTempPath(), "Brick.matpkg");
                case nameof(IInteractionProvider.RequestAcknowledgment):
                    Acknowledged = (string)args[0];
                    return null;
                default:
                    throw new NotSupportedException(targetMethod.Name);
            }
        }
    }

    private class HostMaterial : ICadMaterial
    {
        public ICadDocument Document => null;
        public string Name => "Brick";
        public Cad.Materials.MaterialPreview Preview => new() { MaterialType = MaterialType.Default, Color = GlmSharp.dvec3.Ones };
        public Task<Material> ReadAsync(TextureSourceOption textureSourceOption = TextureSourceOption.Default) => Task.FromResult<Material>(
            new DefaultMaterial { Albedo = new ColorAlbedoSettings { Color = MaterialConstants.AlbedoColorFallback }, Reflection = MaterialConstants.FallbackReflectionSettings });
        public Task WriteAsync(Material data) => Task.CompletedTask;
    }
}
