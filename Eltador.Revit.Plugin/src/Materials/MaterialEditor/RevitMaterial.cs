/*
 * Wraps a Revit material so the editor can read and write its data on the host's thread. ReadAsync
 * and WriteAsync queue their work on the dispatcher, check access first, and then read through the
 * source selector or call Write; WriteAsync also hands the dispatcher the event queue. Write runs
 * one transaction that tries the native update, then stores the editor data with a precedence flag
 * and commits, or rolls back when the updater reports failure. Name and Preview are snapshots,
 * refreshed only by UpdateProperties.
 */
using System;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Localization;
using Eltador.Materials;
using Eltador.Revit.Plugin.Documents;
using Eltador.Threading;
using Material = Autodesk.Revit.DB.Material;

namespace Eltador.Revit.Plugin.Materials.MaterialEditor;

public class RevitMaterial : ICadMaterial
{
    private readonly ICadDispatcher? _dispatcher;
    private readonly IMaterialStorage? _materialStorage;
    private readonly IMaterialSourceSelector? _materialSourceSelector;
    private readonly IMaterialUpdater? _materialUpdater;
    private readonly ISynchronizedEventQueue? _eventQueue;
    private readonly ILogger? _logger;
    public RevitMaterial(Material material, ICadDocument document, ICadDispatcher dispatcher, IMaterialSourceSelector materialSourceSelector, IMaterialStorage materialStorage, IMaterialUpdater materialUpdater, ISynchronizedEventQueue eventQueue, ILogger logger)
    {
        _dispatcher = dispatcher;
        _materialStorage = materialStorage;
        _materialUpdater = materialUpdater;
        _materialSourceSelector = materialSourceSelector;
        _eventQueue = eventQueue;
        _logger = logger;
        Document = document;
        Material = material;
        ElementId = material.Id;
        // Runs after every field is set because it reads Material and the source selector; until
        // then Name and Preview are unset.
        UpdateProperties();
    }
    public Material Material { get; }
    public ElementId ElementId { get; }
    public ICadDocument Document { get; }
    public string Name { get; private set; }
    public MaterialPreview Preview { get; private set; }

    public Task<Eltador.Cad.Materials.Material> ReadAsync(TextureSourceOption textureSource = TextureSourceOption.Default)
    {
        return _dispatcher!.InvokeAsync(() =>
        {
            // An invalid material throws ObjectInvalidException here, which surfaces through the
            // returned task.
            VerifyAccess();
            return _materialSourceSelector!.GetMaterialForEditor(Material);
        }, DispatchSource.External);
    }

    public Task WriteAsync(Eltador.Cad.Materials.Material data)
    {
        return _dispatcher!.InvokeAndFlushAsync(_eventQueue!, () =>
        {
            VerifyAccess();
            Write(data);
        }, DispatchSource.External);
    }

    public void VerifyAccess()
    {
        ((RevitDocument)Document!).VerifyAccess();
        if (!Material!.IsValidObject)
            throw new ObjectInvalidException(this);
    }
    /// <summary>
    /// Does no access check of its own; WriteAsync runs VerifyAccess before calling it.
    /// </summary>
    public void Write(Eltador.Cad.Materials.Material data)
    {
        using SafeTransaction transaction = new(Material.Document, Eltador.Localization.Revit.MaterialEdit_Title);
        // The stored data is read before the update so the updater can compare the new data with
        // the previous data.
        MaterialWithPrecedence currentMaterial = _materialStorage!.Read(Material);
        bool hasPrecedence = false;
        // Starts true so that the NonWritableMaterialException path still stores the data and
        // commits rather than rolling back.
        bool updated = true;
        try
        {
            updated = _materialUpdater!.Update(Material, data, currentMaterial.Material);
        }
        catch (NonWritableMaterialException e)
        {
            _logger.LogException(e, $"Failed to write Material {Material.Name}", LogLevel.Warning);
            // The native material could not take the data, so the stored editor data is marked as
            // overriding it.
            hasPrecedence = true;
        }

        if (!updated)
        {
            // The explicit rollback discards any partial changes before the exception leaves the
            // transaction scope.
            transaction.RollBack();
            throw new Exception($"An error occurred updating Eltador Material {Material.Name}");
        }

        // Stores the new data even when the native update was skipped, keeping the editor's copy
        // current.
        _materialStorage.Write(Material, new MaterialWithPrecedence(data, hasPrecedence));
        transaction.Commit();
    }

    public void UpdateProperties()
    {
        Name = Material.Name;
        // The preview comes from the editor-side material source, so it is recomputed on each
        // refresh rather than cached by the host.
        Preview = _materialSourceSelector!.GetMaterialForEditor(Material).CreatePreview();
    }
}
