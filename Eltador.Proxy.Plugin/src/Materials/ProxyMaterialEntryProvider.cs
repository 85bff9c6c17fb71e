/*
 * Turns host material events into list entry events for the document the editor shows, and builds
 * list entries from CAD materials. Added, changed and selected materials become
 * MaterialEntriesChanged notifications; imported ones do too when the host lacks material events.
 * Materials of other documents are filtered out. A change of the editor document raises
 * MaterialEntryCollectionChanged instead. Entries take their name from the material and their type
 * and color from a preview, and each entry id wraps the CAD material, which
 * ExtractMaterialInstance recovers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Cad.Materials;
using Eltador.ExtensionMethods;
using Eltador.Gui;
using Eltador.Materials;
using Eltador.Materials.Listing;

namespace Eltador.Proxy.Plugin.Materials
{
    public class ProxyMaterialEntryProvider : IMaterialEntryProvider
    {
        private readonly ICadMaterials _materials;
        private readonly MaterialEditorDocumentProvider _documentProvider;
        
        public event EventHandler<MaterialEntryChangeEventArgs> MaterialEntriesChanged;
        public event EventHandler MaterialEntryCollectionChanged;

        public ProxyMaterialEntryProvider(ICadMaterials materials, MaterialEditorDocumentProvider documentProvider, IProxyMaterialImporter materialImporter)
        {
            _materials = materials;
            _documentProvider = documentProvider;
            // Any property change of the document provider is reported as a new collection of
            // entries.
            _documentProvider.PropertyChanged += OnDocumentChanged;

            _materials.MaterialAdded += OnMaterialAdded;
            _materials.MaterialRemoved += OnMaterialRemoved;
            _materials.MaterialChanged += OnMaterialChanged;
            _materials.SelectedMaterialChanged += OnSelectedMaterialChanged;

            materialImporter.MaterialImported += OnMaterialImported;
        }

        private void OnMaterialImported(object sender, MaterialImportedEventArgs e)
        {
            // An import becomes an entry event here only when the host does not support material
            // events. Import results other than Added and Replaced raise nothing.
            if (_materials.AreMaterialEventsSupported)
            {
                return;
            }

            switch (e.ImportResult)
            {
                case MaterialImportResult.Added:
                    RaiseMaterialChangeEvent(e.Material, MaterialEntryChangeAction.Added);
                    break;
                case MaterialImportResult.Replaced:
                    RaiseMaterialChangeEvent(e.Material, MaterialEntryChangeAction.Replaced);
                    break;
            }
        }

        private void OnDocumentChanged(object sender, PropertyChangedEventArgs e)
        {
            MaterialEntryCollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnMaterialAdded(object sender, MaterialAddedEventArgs args)
        {
            RaiseMaterialChangeEvent(args.Material, MaterialEntryChangeAction.Added);
        }

        private void OnMaterialChanged(object sender, MaterialChangedEventArgs args)
        {
            RaiseMaterialChangeEvent(args.Material, MaterialEntryChangeAction.Replaced);
        }
        
        private void OnSelectedMaterialChanged(object sender, SelectedMaterialChangedEventArgs args)
        {
           RaiseMaterialChangeEvent(args.SelectedMaterial, MaterialEntryChangeAction.Selected);
        }

        private void RaiseMaterialChangeEvent(ICadMaterial material, MaterialEntryChangeAction action)
        {
            // A null material, for example a cleared host selection, still produces an event, with
            // a null id and a null entry.
            if (material == null)
            {
                MaterialEntriesChanged?.Invoke(this, new MaterialEntryChangeEventArgs(null, action, null));
                return;
            }

            // Materials without a document pass this filter, while materials of another document
            // are dropped.
            if (material.Document != null && material.Document != _documentProvider.Document)
            {
                return;
            }

            MaterialEntry newMaterialEntry = ToMaterialEntry(material);
            MaterialEntriesChanged?.Invoke(this,
                new MaterialEntryChangeEventArgs(newMaterialEntry.Id, action, newMaterialEntry));
        }

        private void OnMaterialRemoved(object sender, MaterialRemovedEventArgs args)
        {
            ICadMaterial material = args.Material;
            // Here a material without a document is dropped unless the editor has no document
            // either. This differs from the filter in RaiseMaterialChangeEvent.
            if (material.Document != _documentProvider.Document)
            {
                return;
            }

            // A removal sends only the id, with no entry.
            MaterialEntryId materialEntryId = new MaterialEntryId(material);
            MaterialEntriesChanged?.Invoke(this,
                new MaterialEntryChangeEventArgs(materialEntryId, MaterialEntryChangeAction.Removed, null));
        }

        public async Task<List<MaterialEntry>> GetEntriesAsync()
        {
            // Without a document the list is empty rather than null.
            if (_documentProvider.Document == null)
            {
                return new List<MaterialEntry>();
            }

            var materials = await _materials.GetAllMaterialsAsync(_documentProvider.Document);
            return materials.Select(ToMaterialEntry).ToList();
        }

        public async Task UpdateMaterialEntryWithOverridesAsync(ICadMaterial cadMaterial, Material materialWithOverrides)
        {
            // One preview of the overridden material supplies type and color for every member of
            // the appearance group, while each entry keeps its own id and name. For example, a
            // group of three materials yields three Replaced events with the same color.
            MaterialPreview preview = materialWithOverrides.CreatePreview();
            var appearanceGroup = await _materials.GetAppearanceGroupAsync(cadMaterial);

            foreach (var material in appearanceGroup.Select(material => new MaterialEntry(new MaterialEntryId(material))
                     {
                         Name = material.Name,
                         Type = preview.MaterialType.ToEltadorMaterialType(),
                         Color = preview.Color.ToColor()
                     }))
            {
                MaterialEntriesChanged?.Invoke(this, new MaterialEntryChangeEventArgs(material.Id, MaterialEntryChangeAction.Replaced, material));
            }
        }

        private MaterialEntry ToMaterialEntry(ICadMaterial cadMaterial)
        {
            MaterialPreview preview = cadMaterial.Preview;

            return new MaterialEntry(new MaterialEntryId(cadMaterial))
            {
                Name = cadMaterial.Name,
                Type = preview.MaterialType.ToEltadorMaterialType(),
                Color = preview.Color.ToColor()
            };
        }

        /// <summary>
        /// A null id gives null. An id whose native value is not an ICadMaterial makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public static ICadMaterial ExtractMaterialInstance(MaterialEntryId materialEntryId)
        {
            return (ICadMaterial)materialEntryId?.GetNativeId();
        }
    }
}
