using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.Views.ViewManagement;
using Eltador.Bootstrapping;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using GlmSharp;
using Xunit;

namespace Eltador.Archicad.Plugin.Tests;

/// <summary>The jobs the renderer side asks of the plug-in's host API, over the add-on stand-in's project.</summary>
public partial class ArchicadPluginTests
{
    /// <summary>
    /// The notification ids the StandIn_Raise functions hand on as if the host had sent them.
    /// </summary>
    private const int APINotifyEvent_Open = 4, APINotifyEvent_Close = 32, API_ProjectionModifiedID = 0x40;

    [DllImport("Archicad_Eltador_Wrapper", CharSet = CharSet.Unicode)] private static extern int StandIn_AddMaterial(string name, double r, double g, double b);
    [DllImport("Archicad_Eltador_Wrapper")] private static extern int StandIn_RaiseProjectEvent(int notifId);
    [DllImport("Archicad_Eltador_Wrapper")] private static extern int StandIn_RaiseViewEvent(int notifId);

    /// <summary>
    /// The continuation rethrows the original task's exception through GetResult, so a faulted task
    /// still fails the test when passed on as a Task&lt;int&gt; to the generic overload.
    /// </summary>
    private static void Run(Task task) => Run(task.ContinueWith(t => { t.GetAwaiter().GetResult(); return 0; }));

    /// <summary>Events reach their subscribers through the plug-in's event queue, after the host's callback.</summary>
    private static void WaitFor(Func<bool> condition, int seconds = 2)
    {
        // Polls every 5 ms, 200 times per second: the default of 2 seconds allows at most 400
        // checks. On timeout it returns quietly, and the assertions that follow report the
        // failure.
        for (int i = 0; !condition() && i < seconds * 200; i++)
        {
            Thread.Sleep(5);
        }
    }

    [Fact]
    public void Jobs_MaterialsListedReadImportedAndWritten()
    {
        lock (Container)
        {
            var materials = Container.Value.Resolve<ICadMaterials>();
            var document = Container.Value.Resolve<ICadDocuments>().ActiveDocument;

            var listed = Run(materials.GetAllMaterialsAsync(document));
            var brick = Run(listed.Single(m => m.Name == "Brick").ReadAsync());
            var plaster = Run(listed.Single(m => m.Name == "Plaster").ReadAsync());
            // The first import under a new name adds a material; importing again under the same
            // name must replace it rather than add a second.
            var (copy, result) = Run(materials.ImportMaterialAsync(document, "Brick copy", brick));
            Assert.Equal(MaterialImportResult.Added, result);
            Assert.Equal(MaterialImportResult.Replaced, Run(materials.ImportMaterialAsync(document, "Brick copy", brick)).Result);
            Assert.Equal(Albedo(brick), Albedo(Run(copy.ReadAsync())));

            // Writing Plaster's data into the copy must overwrite what the import gave it.
            Run(copy.WriteAsync(plaster));
            Assert.Equal(Albedo(plaster), Albedo(Run(copy.ReadAsync())));
            // Shows that the previous equality proves the write took effect, not that the two
            // materials already matched.
            Assert.NotEqual(Albedo(brick), Albedo(plaster));
            // The second import replaced the first, so exactly one entry carries the copy's name.
            Assert.Single(Run(materials.GetAllMaterialsAsync(document)), m => m.Name == "Brick copy");
        }

        // Serializing compares the albedo by value; the cast requires every read here to return a
        // DefaultMaterial.
        static string Albedo(Material material) => Newtonsoft.Json.JsonConvert.SerializeObject(((DefaultMaterial)material).Albedo);
    }

    [Fact]
    public void Jobs_MaterialDeletedInTheHost_ReadsAsNothing()
    {
        lock (Container)
        {
            var materials = (Materials.ArchicadMaterials)Container.Value.Resolve<ICadMaterials>();
            var document = Container.Value.Resolve<ICadDocuments>().ActiveDocument;
            // The library index it had before ArchiCAD deleted it.
            var deleted = new Materials.ArchicadMaterial(new Materials.ArchicadMaterial.Identifier { Name = "Marble", Index = new ArchicadApi.Materials.LibraryMaterialIndex { Index = 99 } }, document, materials);

            // Reading a material whose library index the project no longer holds yields null
            // rather than an exception.
            Assert.Null(Run(deleted.ReadAsync()));
        }
    }

    [Fact]
    public void Jobs_EmbeddedDataStoredInTheProject_ProjectEventsReachSubscribers()
    {
        lock (Container)
        {
            var documents = Container.Value.Resolve<ICadDocuments>();
            var views = Container.Value.Resolve<ICadEmbeddedData>().EltadorViews;
            var events = new ConcurrentQueue<string>();
            EventHandler<DocumentClosedEventArgs> closed = (_, _) => events.Enqueue("Closed");
            EventHandler<DocumentOpenedEventArgs> opened = (_, e) => events.Enqueue("Opened " + e.Document.Name);
            documents.DocumentClosed += closed;
            documents.DocumentOpened += opened;
            try
            {
                var id = new DataObjectIdentifier(Guid.NewGuid(), "Terrace");
                Run(views.ExecuteOperationsAsync(documents.ActiveDocument, [new SetEmbeddedDataOperation { DataObject = new DataObject(id, "{\"fov\":60}") }]));

                // ArchiCAD closes and opens the project: the plug-in reads the data again from the project.
                StandIn_RaiseProjectEvent(APINotifyEvent_Close);
                StandIn_RaiseProjectEvent(APINotifyEvent_Open);
                // Both notifications must be delivered before the order check, since they reach
                // subscribers only after the host's callback.
                WaitFor(() => events.Count == 2);

                // Closed must come before Opened, and the opened document is the one now active.
                Assert.Equal(["Closed", "Opened " + documents.ActiveDocument.Name], events);
                // The stored JSON must come back unchanged after the reopen made the plug-in read
                // it from the project.
                Assert.Equal("{\"fov\":60}", views.GetStoredData(documents.ActiveDocument, id).Data);
            }
            finally
            {
                // Unsubscribing keeps these handlers off the shared documents service, which later
                // tests use too.
                documents.DocumentClosed -= closed;
                documents.DocumentOpened -= opened;
            }
        }
    }

    [Fact]
    public void Jobs_ViewCreatedInTheEltadorFolder_ViewEventReportsIt()
    {
        lock (Container)
        {
            var container = Container.Value;
            var views = container.Resolve<ICadViews>();
            var added = new ConcurrentQueue<string>();
            EventHandler<ViewAddedEventArgs> onAdded = (_, e) => added.Enqueue(e.View.Name);
            views.ViewAdded += onAdded;
            try
            {
                var snapshot = new ViewportSnapshot
                {
                    Document = container.Resolve<ICadDocuments>().ActiveDocument,
                    Camera = new PerspectiveCamera { Position = new dvec3(0, 2, -10), Orientation = dquat.Identity, FieldOfView = new FieldOfView { Angle = 1, Orientation = FieldOfViewOrientation.Horizontal } },
                    SunPosition = new ExplicitSunPosition { Altitude = 30, Azimuth = 180 },
                };
                Run(views.CreateViewAsync(snapshot, "Terrace"));
                // The new view is reported only once the host signals that its navigator changed.
                StandIn_RaiseViewEvent(API_ProjectionModifiedID); // ArchiCAD's navigator changed
                WaitFor(() => added.Contains("Terrace"));

                Assert.Contains("Terrace", added);
                var item = container.Resolve<IArchicadViewItemManager>().GetAllNavigatorItems().Single(i => i.Name == "Terrace");
                var folder = new API_NavigatorItem();
                // The created view must sit under a navigator folder named Eltador.
                Assert.Equal(HostApiErrCode.NoError, container.Resolve<IHostApi>().ACWAPI_Navigator_GetNavigatorParentItem(item.guid, ref folder));
                Assert.Equal("Eltador", folder.Name);
            }
            finally
            {
                views.ViewAdded -= onAdded;
            }
        }
    }

    [Fact]
    public void Jobs_ViewExportedWithNoRenderingSession_GivesItsWorld()
    {
        lock (Container)
        {
            var container = Container.Value;
            var views = Run(container.Resolve<ICadViews>().GetAllViewsAsync(container.Resolve<ICadDocuments>().ActiveDocument));
            // ExportWorldAsync's export after its view switch, which only the thread that made the dispatcher may run.
            var view = views.Single(v => v.Name == "Garden");
            // ExportWorld is non-public, so reflection reaches it; it is invoked with null for its
            // first two arguments and the Eltador export target.
            var export = view.GetType().GetMethod("ExportWorld", BindingFlags.NonPublic | BindingFlags.Instance)!;
            var world = (IFlatWorldHandle)export.Invoke(view, [null, null, ExportTarget.Eltador]);

            // A non-null snapshot shows the export produced a usable world without any rendering
            // session.
            Assert.NotNull(Run(world.GetWorldSnapshotAsync()));
        }
    }
}
