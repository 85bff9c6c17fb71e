using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Eltador.DynamicMarshal;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.RenderQueue;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using Eltador.Sollavex.Plugin.RenderQueue.Transaction;
using Xunit;
using VgsDelegateContainer = Eltador.Sollavex.Plugin.Api.Marshaling.Delegates.VgsDelegateContainer;

namespace Eltador.Sollavex.Plugin.Tests;

// One process-wide host stand-in: its document is filled once, as the host example does.
public sealed unsafe class SollavexHostTests
{
    private static readonly string HostPath = Path.Combine(AppContext.BaseDirectory, "libEltadorSollavexPluginHost.so");
    private static readonly IHostApi Api = CreateHost();

    private static IHostApi CreateHost()
    {
        IHostApi api = new DynamicMarshalBuilder("EltadorSollavexPluginHost2025", new EmptyLogger()).Load<IHostApi>(HostPath);
        nint module = NativeLibrary.Load(HostPath);
        ((delegate* unmanaged<int, int, nint, void>)NativeLibrary.GetExport(module, "StandIn_AddDocument"))(1, 1, Marshal.StringToCoTaskMemUTF8("/tmp/House.vwx"));
        ((delegate* unmanaged<int, int, int, double, void>)NativeLibrary.GetExport(module, "StandIn_AddLayer"))(0, 1, 0, 12.5);
        var addMaterial = (delegate* unmanaged<int, nint, double, double, double, void>)NativeLibrary.GetExport(module, "StandIn_AddMaterial");
        addMaterial(1, Marshal.StringToCoTaskMemUTF8("Brick"), 0.6, 0.3, 0.2);
        addMaterial(2, Marshal.StringToCoTaskMemUTF8("Glass"), 0.8, 0.9, 1.0);
        return api;
    }

    [Fact]
    public void HostApiReadsTheHostDocumentLayersAndMaterials()
    {
        var documents = new List<Document>();
        var layers = new List<Layer>();
        var materials = new List<MaterialEntry>();
        Api.GetAllDocuments(d => documents.Add(d));
        Api.GetAllLayers(l => layers.Add(l));
        Api.GetAllMaterials(false, m => materials.Add(m));

        Assert.Equal("/tmp/House.vwx", Assert.Single(documents).Filepath);
        Assert.True(documents[0].IsActive);
        Assert.Equal(12.5, Assert.Single(layers).Elevation);
        Assert.Equal(new[] { "Brick", "Glass" }, materials.ConvertAll(m => m.Name));
    }

    [Fact]
    public void RenderQueueCollectsOneChangeBlockIntoOneTransaction()
    {
        var transactions = new Recorder();
        var observer = new NativeRenderQueueObserver(transactions, new Recorder(), 2025, new NoMaterials(), new InvalidLayerCache(), new EmptyLogger());
        var queueId = Guid.NewGuid();
        Assert.True(Api.RegisterVgs(queueId, out _, new VgsDelegateContainer(observer), Api.UpgradeVgsVersion()));
        try
        {
            nint module = NativeLibrary.Load(HostPath);
            Assert.Equal(1, ((delegate* unmanaged<int, int>)NativeLibrary.GetExport(module, "StandIn_SendScene"))(3));
        }
        finally
        {
            Api.UnregisterVgs(queueId);
        }

        var transaction = Assert.Single(transactions.Committed);
        var delta = transaction.WorldTreeDelta;
        Assert.Equal(3, delta.ObjectsAdded.Length);
        Assert.Single(delta.TessellationAdded);
        Assert.Equal(2, delta.MaterialsAdded.Length);
        Assert.NotNull(transaction.Camera);
        Assert.Equal(new[] { "opened", "started", "committed", "closed" }, transactions.Events);
    }

    private sealed class Recorder : IRenderQueueTransactionObserver
    {
        public List<string> Events { get; } = new();
        public List<RenderQueueTransaction> Committed { get; } = new();
        public void OnRenderQueueOpened() => Events.Add("opened");
        public void OnRenderQueueClosed() => Events.Add("closed");
        public void OnTransactionStarted(EventMetadata metadata) => Events.Add("started");
        public void OnTransactionProgress(EventMetadata metadata) { }
        public void OnTransactionCommitted(EventMetadata metadata, RenderQueueTransaction transaction)
        {
            Events.Add("committed");
            Committed.Add(transaction);
        }
        public void OnTransactionAborted(EventMetadata metadata) => Events.Add("aborted");
    }

    private sealed class NoMaterials : INativeMaterialCache
    {
        public event EventHandler<MaterialsChangedEventArgs> MaterialsChanged { add { } remove { } }
        public Models.NativeMaterial GetNativeMaterial(string materialName) => null;
        public void Dispose() { }
    }
}
