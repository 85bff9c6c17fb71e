using Eltador.Cad.Materials;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin
{
    /// <summary>
    /// The other half of SketchupMaterials: the materials observer that keeps the cache in step with the
    /// model's materials and raises the material events.
    /// </summary>
    public partial class SketchupMaterials
    {
        public void OnMaterialAdd(IMaterial material)
        {
            // An import adds the material itself, inside its operation, before the host reports it.
            if (_allMaterials.ContainsKey(material))
            {
                return;
            }

            _ = RaiseMaterialAddedAsync(AddMaterial(material));
        }

        public void OnMaterialRemove(IMaterial material)
        {
            if (_allMaterials.Remove(material, out var sketchupMaterial))
            {
                _ = MaterialRemoved.InvokeAndCatchAsync(this, new MaterialRemovedEventArgs { Material = sketchupMaterial }, _logger);
            }
        }

        public void OnMaterialChange(IMaterial material)
        {
            if (_allMaterials.TryGetValue(material, out var sketchupMaterial))
            {
                _ = MaterialChanged.InvokeAndCatchAsync(this, new MaterialChangedEventArgs { Material = sketchupMaterial }, _logger);
            }
        }

        /// <summary>
        /// A selection made by <see cref="SelectMaterialAsync"/> is not reported back.
        /// </summary>
        public void OnMaterialSetCurrent(IMaterial material)
        {
            if (_suppressSelectionEvent)
            {
                return;
            }

            _ = RaiseSelectedMaterialChangedAsync(GetCadMaterial(material));
        }
    }
}
