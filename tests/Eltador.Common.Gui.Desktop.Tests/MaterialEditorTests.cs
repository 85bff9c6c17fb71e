using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Gui.Materials;
using Eltador.Materials;
using Xunit;

namespace Eltador.Common.Gui.Desktop.Tests;

/// <summary>
/// The material editor loads the material the user selects in the host, which enables its panels and its export.
/// </summary>
public class MaterialEditorTests(GuiHost host)
{
    [Fact]
    public async Task TheMaterialSelectedInTheHostIsLoadedIntoTheEditor()
    {
        var editor = host.Resolve<MaterialEditorViewModel>();
        var exportRequeried = false;
        host.Ui.Invoke(() => editor.ExportCommand.CanExecuteChanged += (_, _) => exportRequeried = true);
        Assert.False(editor.MaterialEditingEnabled);

        host.Cad.HostMaterials.Select(new HostMaterial());
        for (var end = DateTime.Now.AddSeconds(10); !editor.MaterialEditingEnabled && DateTime.Now < end;)
        {
            await Task.Delay(50);
        }

        Assert.Equal(("Brick", true), (editor.MaterialName, editor.MaterialEditingEnabled));
        host.Ui.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        Assert.True(exportRequeried && host.Ui.Invoke(() => editor.ExportCommand.CanExecute(null)));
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
