/*
 * Tests the Revit plug-in against an in-process Revit API, with each test building its own
 * Application and UIApplication so that none shares state. The first test writes, reads, modifies
 * and deletes embedded data objects inside one started transaction. The second tracks documents as
 * they are opened, activated and closed. The third derives an asset scale from a family type's
 * parameters, and the fourth shuts the plug-in down before its late start has built anything.
 */
using System;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Eltador;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Revit.Plugin.Assets;
using Eltador.Revit.Plugin.Documents;
using Eltador.Revit.Plugin.EmbeddedData;
using Xunit;

public class RevitPluginTests
{
    [Fact]
    public void EmbeddedDataObjectsAreWrittenReadChangedAndDeletedInTheDocument()
    {
        var document = new Application().NewProjectDocument("Construction-Default.rte");
        var access = new IndividualStorageEmbeddedDataAccess(new EmbeddedDataObjectSchema
        {
            SchemaGuid = Guid.NewGuid(), SchemaName = "TestSchema", StorageName = "Test.Storage",
        });
        var id = new DataObjectIdentifier(Guid.NewGuid(), "views");

        // Revit accepts model changes only inside a started transaction, so Add, Modify and Delete
        // all run between Start and Commit.
        using var transaction = new Transaction(document, "Embedded data");
        transaction.Start();
        DataStorage storage = access.Add(document, new DataObject(id, "{\"name\":\"Front\"}"));
        // Single also checks that Add created exactly one DataStorage in the document, and the
        // snapshot is keyed by the DataObjectIdentifier.
        Assert.Equal("{\"name\":\"Front\"}", access.ReadSnapshot(access.GetDataStorages(document).Single()).Snapshot[id]);

        access.Modify(storage, new DataObject(id, "{\"name\":\"Back\"}"));
        Assert.Equal("{\"name\":\"Back\"}", access.ReadSnapshot(storage).Snapshot[id]);

        access.Delete(storage, id);
        // A storage whose ReadSnapshot yields null counts as having no keys, so the check holds
        // whether the delete emptied the storage or left no snapshot.
        Assert.DoesNotContain(id, access.GetDataStorages(document).SelectMany(s => access.ReadSnapshot(s)?.Snapshot.Keys ?? []));
        transaction.Commit();
    }

    [Fact]
    public void DocumentsAreTrackedWhenOpenedActivatedAndClosed()
    {
        var application = new Application();
        var uiApplication = new UIApplication(application);
        var queue = new SynchronizedEventQueue();
        var documents = new RevitDocuments(uiApplication, queue, new EmptyLogger());
        var first = application.NewProjectDocument("Construction-Default.rte");
        uiApplication.OpenAndActivateDocument(first, View3D.CreateIsometric(first, ElementId.InvalidElementId));
        // Load runs after the first document is already open and active, so it must pick up
        // existing documents. The second document is then tracked from events alone.
        documents.Load();
        ICadDocument closing = null;
        documents.DocumentClosing += (_, e) => closing = e.Document;

        Assert.Same(documents.Get(first), documents.ActiveDocument);

        var second = application.NewProjectDocument("Construction-Default.rte");
        uiApplication.OpenAndActivateDocument(second, View3D.CreateIsometric(second, ElementId.InvalidElementId));
        Assert.Equal(2, documents.GetAllDocuments().Length);
        Assert.Same(documents.Get(second), documents.ActiveDocument);

        RevitDocument closed = documents.Get(second);
        // The argument false closes without saving; DocumentClosing must then hand out the same
        // RevitDocument instance that Get returned while it was open.
        second.Close(false);
        Assert.Same(closed, closing);
        Assert.Single(documents.GetAllDocuments());
    }

    [Fact]
    public void AssetScaleWithoutAnInstanceHeightComesFromTheTypesHeight()
    {
        // A planting family the plug-in made (native height 3 ft), its type's height raised to 6 ft; the instance has no own height.
        var symbol = new FamilySymbol();
        symbol.ParameterList.Add(new Parameter(new Definition(EltadorAssetManager.NativeAssetHeightParameter), StorageType.Double, 3.0));
        symbol.ParameterList.Add(new Parameter(new Definition(nameof(BuiltInParameter.CASEWORK_HEIGHT)), StorageType.Double, 6.0));

        // The instance has no own height, so the scale is the type's height over the native
        // height: 6.0 / 3.0 = 2.0.
        Assert.Equal(2.0, new EltadorAssetManager(null, new EmptyLogger()).ExtractScale(symbol, new FamilyInstance { Symbol = symbol }));
    }

    [Fact]
    public void ShutdownBeforeTheLateStartRanSucceeds()
    {
        // Revit closes before its first idle, so the late start that builds the container never ran.
        var application = new UIControlledApplication(new UIApplication(new Application()), new AddInId(Guid.NewGuid()));

        // OnShutdown must report Succeeded even though nothing the late start creates exists yet.
        Assert.Equal(Result.Succeeded, new Eltador.Revit.Plugin.EltadorRevitPlugin().OnShutdown(application));
    }
}
