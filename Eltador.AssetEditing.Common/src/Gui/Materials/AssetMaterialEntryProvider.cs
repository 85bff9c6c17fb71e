/*
 * Keeps the material entry list for the active asset project and republishes selections. Entries
 * are rebuilt from the project's packages at construction, on a project switch and on source model
 * changes. Each rebuild raises MaterialEntryCollectionChanged and, when the project has materials,
 * selects the first entry through the selection handler. That selection comes back through
 * EntrySelected and is raised again as a Selected MaterialEntriesChanged event. Every subscription
 * uses WeakEventManager, so the project provider and selection handler hold this provider only
 * weakly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Eltador.ContentTooling.Common.IO;
using Eltador.FileFormats;
using Eltador.Gui.Materials;
using Eltador.Materials.Listing;

namespace Eltador.ContentTooling.Common.Gui.Materials
{
    public class AssetMaterialEntryProvider : IMaterialEntryProvider
    {
        private readonly IActiveAssetProjectProvider _activeAssetProjectProvider;

        private readonly IMaterialEntrySelectionHandler _materialEntrySelectionHandler;

        private List<MaterialEntry> _materialEntries;

        public AssetMaterialEntryProvider(IActiveAssetProjectProvider activeAssetProjectProvider,
            IMaterialEntrySelectionHandler materialEntrySelectionHandler)
        {
            _activeAssetProjectProvider = activeAssetProjectProvider;
            _materialEntrySelectionHandler = materialEntrySelectionHandler;

            // Entries are built before any handler is attached, so the first selection made here
            // fires before this provider's own EntrySelected handler exists.
            UpdateEntries();
            WeakEventManager<IActiveAssetProjectProvider, EventArgs>.AddHandler(
                _activeAssetProjectProvider, nameof(IActiveAssetProjectProvider.ActiveProjectChanged),
                ActiveAssetProjectProvider_OnProjectChanged);
            WeakEventManager<IActiveAssetProjectProvider, AssetProjectModifiedEventArgs>.AddHandler(
                _activeAssetProjectProvider, nameof(IActiveAssetProjectProvider.ActiveProjectModified),
                ActiveAssetProjectProvider_OnProjectModified);
            WeakEventManager<IMaterialEntrySelectionHandler, EntrySelectedEventArgs>.AddHandler(
                _materialEntrySelectionHandler,
                nameof(IMaterialEntrySelectionHandler.EntrySelected),
                MaterialEntrySelectionHandler_OnEntrySelected);
        }

        public event EventHandler<MaterialEntryChangeEventArgs> MaterialEntriesChanged;

        public event EventHandler MaterialEntryCollectionChanged;

        private void ActiveAssetProjectProvider_OnProjectChanged(object sender, EventArgs e)
        {
            UpdateEntries();
        }

        private void ActiveAssetProjectProvider_OnProjectModified(object sender, AssetProjectModifiedEventArgs e)
        {
            if (e.ModifiedArea == ModificationArea.SourceModel)
            {
                UpdateEntries();
            }
        }

        public void UpdateEntries()
        {
            // A project without materials yields an empty list and no selection update.
            if (!_activeAssetProjectProvider.HasMaterials)
            {
                _materialEntries = new List<MaterialEntry>();
                MaterialEntryCollectionChanged?.Invoke(this, EventArgs.Empty);
                return;
            }

            var materialPackages = _activeAssetProjectProvider.GetMaterialPackages();

            // Packages Stone and Brick, each with an extension, become entries named Brick and
            // Stone in that order, and Brick is selected below.
            _materialEntries = materialPackages
                .Select(CreateFromAssetMaterialPackage)
                .OrderBy(m => m.Name)
                .ToList();

            MaterialEntry CreateFromAssetMaterialPackage(AssetMaterialPackage package)
            {
                // The id comes from the full filename, while the display name is the filename
                // without its last extension.
                return new MaterialEntry(MaterialEntryIdMapper.ConvertFilenameToEntryId(package.Filename))
                {
                    Name = Path.GetFileNameWithoutExtension(package.Filename)
                };
            }

            MaterialEntryCollectionChanged?.Invoke(this, EventArgs.Empty);
            // Selection is updated after the collection event, so listeners have the new list
            // before the selected entry changes.
            _materialEntrySelectionHandler.UpdateSelection(_materialEntries[0].Id);
        }

        private void MaterialEntrySelectionHandler_OnEntrySelected(object sender, EntrySelectedEventArgs e)
        {
            MaterialEntriesChanged?.Invoke(this,
                new MaterialEntryChangeEventArgs(e.Id, MaterialEntryChangeAction.Selected, null));
        }

        public Task<List<MaterialEntry>> GetEntriesAsync()
        {
            // Returns the current list in an already completed task; UpdateEntries replaces the
            // list rather than changing it.
            return Task.FromResult(_materialEntries);
        }
    }
}
