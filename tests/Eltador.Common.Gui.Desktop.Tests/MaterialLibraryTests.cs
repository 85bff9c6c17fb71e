using Eltador.Cad.Remote.Tests;
using Eltador.Gui.MaterialLibrary;
using Unity;
using Unity.Resolution;
using Xunit;

namespace Eltador.Common.Gui.Desktop.Tests;

/// <summary>
/// The material library window, made on the plug-in's UI thread, follows the active document that the host reports
/// from another thread (the remote-call thread).
/// </summary>
public class MaterialLibraryTests(GuiHost host)
{
    [Fact]
    public async Task TheLibraryFollowsTheActiveDocumentTheHostReportsFromAnotherThread()
    {
        var plan = new TestDocument("Plan");
        var documents = new TestDocuments(plan);
        var window = host.Ui.Invoke(() => host.Container.Resolve<MaterialLibraryWindow>(new ParameterOverride("documents", documents)));
        Assert.False(host.Ui.Invoke(() => window.NoActiveDocument));

        await documents.ActivateAsync(null);
        Assert.True(host.Ui.Invoke(() => window.NoActiveDocument));
        await documents.ActivateAsync(plan);
        Assert.False(host.Ui.Invoke(() => window.NoActiveDocument));

        host.Ui.Invoke(window.Close);
    }
}
