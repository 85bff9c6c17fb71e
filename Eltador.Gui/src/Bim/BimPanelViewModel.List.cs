using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Bim;

namespace Eltador.Gui.Bim
{
    public partial class BimPanelViewModel
    {
        /// <summary>
        /// An element chosen in the list shows its detail (a group or nothing closes it) and is
        /// selected in the renderer, with all of its instances.
        /// </summary>
        private async void BimGeometryListViewModel_OnElementActivated(object sender, BimElementActivatedEventArgs e)
        {
            try
            {
                await SetBimDetailByIdAsync(e.BimElements.Count == 1 ? e.BimElements[0].Id : default(BimElementId));

                if (e.BimElements.Count > 0)
                {
                    await SelectBimElementsInRendererAsync(e.BimElements);
                }
            }
            catch (Exception ex)
            {
                HandleSelectionError(ex);
            }
        }

        /// <summary>
        /// The hover effect in the renderer follows the element hovered in the list.
        /// </summary>
        private async void BimGeometryListViewModel_OnElementHovered(object sender, BimElementActivatedEventArgs e)
        {
            try
            {
                ClearBimElementHighlight();
                await HighlightBimElementInRendererAsync(e.BimElements);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Failed to highlight BIM elements");
            }
        }

        private async Task SelectBimElementsInRendererAsync(IEnumerable<BimElementItemData> bimElementsData)
        {
            var idsToSelect = await GetRendererInstanceIdsAsync(bimElementsData);

            using (var scope = _instance.BeginApiScope())
            {
                if (!scope.TryGetSelectionApi(out var selectionApi))
                {
                    return;
                }

                selectionApi.DeactivateAllSelectionEffects();
                foreach (var rendererId in idsToSelect)
                {
                    selectionApi.ActivateSelectionEffect(rendererId.ModelId, rendererId.InstanceId);
                }
            }
        }
    }
}
