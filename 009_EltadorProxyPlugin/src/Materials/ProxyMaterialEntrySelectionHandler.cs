using System;
using System.Windows;
using Eltador.Cad.Materials;
using Eltador.Materials.Listing;
using AppearanceGroupObjectSelectionChangedEventArgs = Eltador.Cad.Elements.AppearanceGroupObjectSelectionChangedEventArgs;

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
    }
}
