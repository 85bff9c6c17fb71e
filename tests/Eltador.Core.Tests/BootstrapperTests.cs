using Eltador.Bootstrapping;
using Eltador.DynamicMarshal;
using Eltador.Feedback;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.RendererApi;
using Unity;
using Xunit;

namespace Eltador.Core.Tests;

/// <summary>
/// The core's container as a host builds it: a subclass of <see cref="BootstrapperBase"/> that adds what the host
/// provides. The WPF dispatchers of the bootstrapping thread are the one thing a Linux run cannot have, so the host
/// registers calling-thread dispatchers in their place.
/// </summary>
public class BootstrapperTests
{
    [Fact]
    public void TheContainerRegistersTheCoreAndTheRendererInstanceStartsOnTheStandIn()
    {
        using var container = new UnityContainer();
        new TestHostBootstrapper().RegisterTypes(container);

        container.Resolve<LinkEltadorInstanceToDynamicLoadedLibrary>();
        var instance = container.Resolve<IEltadorInstance>();

        Assert.Same(instance, container.Resolve<IEltadorInstance>());
        Assert.True(instance.Start(new StartupParameters()));
        Assert.True(instance.IsRunning);
        instance.Stop();
    }

    [Fact]
    public void FeedbackCollectsEachProgramsLogFilesFromTheCompanyTempFolder()
    {
        using var container = new UnityContainer();
        new TestHostBootstrapper().RegisterTypes(container);
        var folder = container.Resolve<ICompanyDirectoryProvider>().GetCompanyDirectory(TempPath.GetTempPath());
        var id = Guid.NewGuid();
        string[] logs = [Path.Combine(folder, $"Eltador-{id}.log"), Path.Combine(folder, $"CustomAssetEditor-{id}.log"), Path.Combine(folder, $"Eltador-{id}.txt")];
        Directory.CreateDirectory(folder);
        try
        {
            foreach (var log in logs)
                System.IO.File.WriteAllText(log, "started");

            // All registered collectors, as the feedback form gets them; the Windows-only ones find nothing here.
            var collected = container.Resolve<ILogFileCollector[]>().SelectMany(c => c.GetAvailableLogFiles())
                .Where(f => f.FullPath.Contains(id.ToString())).Select(f => (f.Application, Path.GetFileName(f.FullPath)));

            Assert.Equal([("Eltador", $"Eltador-{id}.log"), ("Custom Asset Editor", $"CustomAssetEditor-{id}.log")], collected.OrderByDescending(f => f.Item1));
        }
        finally
        {
            foreach (var log in logs)
                System.IO.File.Delete(log);
        }
    }

    private sealed class TestHostBootstrapper : BootstrapperBase
    {
        public override void RegisterTypes(IUnityContainer container)
        {
            base.RegisterTypes(container);
            container.RegisterInstance<ILoggerFactory>(new EmptyLoggerFactory());
            container.RegisterInstance<IApplicationDirectories>(new RendererBinaries());
        }

        protected override void RegisterDispatchers(IUnityContainer container)
        {
            container.RegisterInstance<IEltadorUiDispatcher>(new CallingThreadDispatcher());
            container.RegisterInstance<ICadDispatcher>(new CallingThreadDispatcher());
        }
    }
}
