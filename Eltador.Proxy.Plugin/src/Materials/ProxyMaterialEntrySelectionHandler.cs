using System;
using System.Windows;
using Eltador.Cad.Materials;
using Eltador.Materials.Listing;

namespace Eltador.Proxy.Plugin.Materials
{
    public class ProxyMaterialEntrySelectionHandler : IMaterialEntrySelectionHandler
    {
        private readonly ICadMaterials _materials;
        private readonly IEltadorUiDispatcher _dispatcher;
        private readonly ILogger _logger;

        public ProxyMaterialEntrySelectionHandler(ICadMaterials materials, IEltadorUiDispatcher dispatcher, ILogger logger)
        {
            _materials = materials;
            _dispatcher = dispatcher;
            _logger = logger;
            // The host's selected material, and the material an open request names, are the
            // selections the editor loads.
            _materials.SelectedMaterialChanged += (sender, e) => RaiseEntrySelected(e.SelectedMaterial);
            _materials.OpenMaterialEditorRequested += (sender, e) =>
            {
                if (e.SelectedMaterial != null)
                {
                    RaiseEntrySelected(e.SelectedMaterial);
                }
            };
        }

        /// <summary>
        /// Raised on the UI thread after the host reports a selection.
        /// </summary>
        public event EventHandler<EntrySelectedEventArgs> EntrySelected;

        /// <summary>
        /// Selects the entry's CAD material in the host; a failure there is logged, not thrown to
        /// the material list.
        /// </summary>
        public async void UpdateSelection(MaterialEntryId entryMaterialId)
        {
            try
            {
                await _materials.SelectMaterialAsync(ProxyMaterialEntryProvider.ExtractMaterialInstance(entryMaterialId));
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }

        private void RaiseEntrySelected(ICadMaterial material)
        {
            var id = material == null ? null : new MaterialEntryId(material);
            _dispatcher.Post(() => EntrySelected?.Invoke(this, new EntrySelectedEventArgs(id)));
        }
    }
}
