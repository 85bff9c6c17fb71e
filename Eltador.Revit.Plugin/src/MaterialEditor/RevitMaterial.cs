/*
 * Wraps one Revit material element as an editor material. ReadAsync and WriteAsync run their work
 * through the CAD dispatcher, and VerifyAccess checks the owning document and that the element
 * still exists before anything is read or written. Write opens a transaction and updates the Revit
 * material from the editor data through the updater. It then stores that data, with a precedence
 * flag, for the element and commits. Name and Preview are cached snapshots, filled in the
 * constructor and refreshed only by UpdateProperties.
 */
using Autodesk.Revit.DB;

using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Diagnostics;
using Eltador.Localization;
using Eltador.Materials;
using Eltador.Revit.Plugin.Export;
using Eltador.Threading;

using Material = Autodesk.Revit.DB.Material;

namespace Eltador.Revit.Plugin.MaterialEditor;

public class RevitMaterial : ICadMaterial
{
    private readonly ICadDispatcher _dispatcher;
    private readonly IMaterialStorage _materialStorage;
    private readonly IMaterialSourceSelector _materialSourceSelector;
    private readonly IMaterialUpdater _materialUpdater;
    private readonly ISynchronizedEventQueue _eventQueue;
    private readonly ILogger _logger;

    public RevitMaterial(Material material, ICadDocument document, ICadDispatcher dispatcher, IMaterialSourceSelector materialSourceSelector,
        IMaterialStorage materialStorage, IMaterialUpdater materialUpdater, ISynchronizedEventQueue eventQueue, ILogger logger)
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
        // Name and Preview are filled once here, so later changes to the Revit material show only
        // after UpdateProperties is called again.
        UpdateProperties();
    }

    public Material Material { get; }
    public ElementId ElementId { get; }
    public ICadDocument Document { get; }
    public string? Name { get; private set; }
    public MaterialPreview Preview { get; private set; }
    
    public Task<Cad.Materials.Material> ReadAsync()
    {
        return _dispatcher.InvokeAsync(() =>
        {
            VerifyAccess();
            return _materialSourceSelector.GetMaterialForEditor(Material);
        }, DispatchSource.External);
    }

    public Task WriteAsync(Cad.Materials.Material data)
    {
        // Unlike ReadAsync, this dispatch also flushes the synchronized event queue around the
        // write.
        return _dispatcher.InvokeAndFlushAsync(_eventQueue, () =>
        {
            VerifyAccess();
            Write(data);
        }, DispatchSource.External);
    }

    /// <summary>
    /// Throws InvalidCastException if Document is not a RevitDocument, and ObjectInvalidException
    /// once the Revit element is no longer valid.
    /// </summary>
    public void VerifyAccess()
    {
        ((RevitDocument)Document).VerifyAccess();

        if (!Material.IsValidObject)
        {
            throw new ObjectInvalidException(this);
        }
    }

    public void Write(Cad.Materials.Material data)
    {
        using var transaction = new SafeTransaction(Material.Document, Eltador.Localization.Revit.MaterialEdit_Title);
        
        // The previously stored material is passed to the updater as the prior state.
        var preExistingMaterialStorage = _materialStorage.Read(Material);
        var hasPrecedence = false;
        var status = true;
        
        try
        {
            status = _materialUpdater.Update(Material, data, preExistingMaterialStorage.Material);
        }
        catch (NonWritableMaterialException ex)
        {
            // A non-writable material is not treated as a failure: status stays true, so the data
            // is still stored with precedence set and the transaction commits.
            _logger.LogException(ex, "Failed to write Material " + Material.Name);
            hasPrecedence = true;
        }
        if (!status)
        {
            // Rolling back before throwing leaves the element unchanged; the using block then
            // disposes the transaction.
            transaction.RollBack();
            throw new Exception("An error occurred updating Eltador Material " + Material.Name);
        }

        _materialStorage.Write(Material, new MaterialWithPrecedence(data, hasPrecedence));
        transaction.Commit();
    }

    public void UpdateProperties()
    {
        Name = Material.Name;
        Preview = MaterialExtensions.CreatePreview(_materialSourceSelector.GetMaterialForEditor(Material));
    }
}
