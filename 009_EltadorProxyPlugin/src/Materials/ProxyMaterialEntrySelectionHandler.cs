using System;
using System.Windows;
using Eltador.Cad.Materials;
using Eltador.Materials.Listing;

namespace Eltador.Proxy.Plugin.Materials
{
    public class ProxyMaterialEntrySelectionHandler : IMaterialEntrySelectionHandler
    {
        private readonly ICadMaterials _materials;
        private readonly ILogger _logger;

        public ProxyMaterialEntrySelectionHandler(ICadMaterials materials, ILogger logger)
        {
            _materials = materials;
            _logger = logger;
        }

        /// <summary>
        /// Nothing in this class raises the event, so subscribers get no selections from it.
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
    }
}
