using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.IO;
using Eltador.License;
using Eltador.License.Dto;

namespace Eltador.Core.Tests;

// Test doubles shared by the core's tests; Eltador.Common.Gui.Tests links this file too.

/// <summary>
/// An open document that can hold embedded data.
/// </summary>
internal sealed class Document : ICadDocument
{
    public string Name => "Tower";
    public string Filepath => "Tower.cad";
    public bool SupportsEmbeddedData => true;
    public bool IsAccessible => true;
    public bool IsClosed => false;
}

/// <summary>
/// A document's embedded data objects held in memory, keyed by document and identifier; one container serves every
/// kind of embedded data.
/// </summary>
internal sealed class MemoryEmbeddedData : ICadEmbeddedDataObjects, ICadEmbeddedData
{
    private readonly Dictionary<(ICadDocument, DataObjectIdentifier), DataObject> _objects = new();

    public event EventHandler<DataObjectsModifiedEventArgs> DataObjectsModified;

    public DataObject[] GetAllStoredData(ICadDocument document) =>
        _objects.Where(x => x.Key.Item1 == document).Select(x => x.Value).ToArray();

    public DataObject GetStoredData(ICadDocument document, DataObjectIdentifier identifier) =>
        _objects.GetValueOrDefault((document, identifier));

    public Task ExecuteOperationsAsync(ICadDocument document, CadEmbeddedDataOperation[] operations)
    {
        foreach (var operation in operations)
        {
            if (operation is SetEmbeddedDataOperation set)
                _objects[(document, set.DataObject.Identifier)] = set.DataObject;
            else if (operation is DeleteEmbeddedDataOperation delete)
                _objects.Remove((document, delete.Identifier));
        }
        DataObjectsModified?.Invoke(this, new DataObjectsModifiedEventArgs(document, [], [], []));
        return Task.CompletedTask;
    }

    public ICadEmbeddedDataObjects EltadorViews => this;
    public ICadEmbeddedDataObjects VisualSettingPresets => this;
    public ICadEmbeddedDataObjects CollaborationIssues => this;
    public ICadEmbeddedDataObjects SiteContextConfiguration => this;
    public ICadEmbeddedDataObjects SiteContextData => this;
    public ICadEmbeddedDataObjects BuildingPerformance => this;
    public ICadEmbeddedDataObjects RoomDetection => this;
    public ICadEmbeddedDataObjects LightPresets => this;
}

/// <summary>
/// A licence in a fixed state, as the licence server or a key would have set it.
/// </summary>
internal sealed class StateLicense(LicenseInfo selected) : IEltadorLicense
{
    public LicenseInfo SelectedLicense => selected;
    public IReadOnlyList<LicenseInfo> AllLicenses => [selected];
    public event EventHandler SelectedLicenseChanged;
    public event EventHandler AllLicensesChanged;
    public Task<LicenseError> SetNewLicenseKeyAsync(string licenseKey) => throw new NotSupportedException();
    public Task<ILicenseSession> EnterCriticalCodeAsync(bool silent = false) => throw new NotSupportedException();
    public Task<LicenseError> ActivateAsync(LicenseInfo license = null) => throw new NotSupportedException();
    public Task<LicenseError> DeactivateAsync(LicenseInfo license = null) => throw new NotSupportedException();
    public Task<LicenseError> RemoveAsync(LicenseInfo license = null) => throw new NotSupportedException();
    public Task UpdateAsync() => throw new NotSupportedException();
}

/// <summary>
/// The application directories with the renderer stand-in (stubs/EltadorRenderer) next to the test output.
/// </summary>
internal sealed class RendererBinaries : IApplicationDirectories
{
    public string RootPath => AppContext.BaseDirectory;
    public string PathToRendererBinaries => Path.Combine(AppContext.BaseDirectory, "Renderer", "Bin64");
    public string PathToRendererTextures => Path.Combine(AppContext.BaseDirectory, "Renderer", "SystemData", "Textures");
    public string LocalizationBaseDir => AppContext.BaseDirectory;
    public string EltadorStandaloneHostLauncherDir => AppContext.BaseDirectory;
    public string AssetConverterGltfExe => null;
}

internal sealed class EmptyLoggerFactory : ILoggerFactory
{
    public LogLevel GlobalLogLevel { get; set; }
    public ILogger CreateLogger(string name) => new EmptyLogger();
}

/// <summary>
/// Runs every request at once on the calling thread.
/// </summary>
internal sealed class CallingThreadDispatcher : IEltadorUiDispatcher, ICadDispatcher
{
    public void Post(Action action) => action();
    public void Invoke(Action action, CancellationToken cancellationToken = default) => action();
    public void Invoke(Func<Task> function, CancellationToken cancellationToken = default) => function().GetAwaiter().GetResult();
    public T Invoke<T>(Func<T> func, CancellationToken cancellationToken = default) => func();
    public Task InvokeAsync(Action action, CancellationToken cancellationToken = default) { action(); return Task.CompletedTask; }
    public Task InvokeAsync(Func<Task> function, CancellationToken cancellationToken = default) => function();
    public bool CheckAccess() => true;
}

/// <summary>
/// No proxy: the requests go straight to the servers.
/// </summary>
internal sealed class NoProxy : Network.IWebProxyProvider
{
    public event EventHandler ProxyChanged;

    public System.Net.IWebProxy GetProxy(Uri requestUri = null) => null;
}
