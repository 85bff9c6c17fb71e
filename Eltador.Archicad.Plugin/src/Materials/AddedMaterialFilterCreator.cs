/*
 * Works out which materials a new export must read again by comparing the new root model against
 * the previous export. GetPotentiallyChangedMaterials walks the new root's geometry sub-instances
 * and collects the front and back materials of elements that are new or differ from their old
 * counterpart. It then drops any material that an unchanged element still uses.
 * AddedMaterialFilter wraps that set in a predicate. Materials the predicate rejects are copied
 * from the old material set into RetainedMaterials, so callers should read that dictionary only
 * after the filter has been applied.
 */
using Eltador.Cad.ExportedWorld;

namespace Eltador.Archicad.Plugin.Materials;

public class AddedMaterialFilterCreator
{
    /// <summary>
    /// Root of the previous export; its sub-instances are matched by Id against the new root.
    /// </summary>
    private readonly ExportedModelInstance _oldRootInstance;
    private readonly WorldGraphMaterials _oldMaterials;
    private readonly ILogger _logger;

    public AddedMaterialFilterCreator(ExportedModelInstance oldRootInstance, WorldGraphMaterials oldMaterials, ILogger logger)
    {
        _oldRootInstance = oldRootInstance;
        _oldMaterials = oldMaterials;
        _logger = logger;
    }

    public AddedMaterialFilter CreateFilter(ExportedModelInstance newRootInstance)
    {
        return new AddedMaterialFilter(newRootInstance, this);
    }

    /// <summary>
    /// Returns materials used only by added or changed elements. For example, if M is on a changed
    /// wall and also on an unchanged slab, it ends up in unchangedMaterials and is removed at the
    /// end.
    /// </summary>
    private static HashSet<ExportId> GetPotentiallyChangedMaterials(ExportedModelInstance oldRoot, ExportedModelInstance newRoot)
    {
        var addedMaterials = new HashSet<ExportId>();
        var unchangedMaterials = new HashSet<ExportId>();

        // We are only interested in root-level node instances, as each element corresponds to one (instance id) geometry
        var oldModelMap = oldRoot.Definition.SubInstances.ToDictionary(x => x.Id);

        // Sub-instances whose content is not ExportedGeometry contribute no materials at all.
        foreach (var element in newRoot.Definition.SubInstances.Where(si => si.Definition.Content is ExportedGeometry))
        {
            var geometry = (ExportedGeometry)element.Definition.Content;
            // An element counts as unchanged only if its Id exists in the old root and it compares
            // equal with == to the old sub-instance.
            if (oldModelMap.TryGetValue(element.Id, out var oldElement) && element == oldElement)
            {
                // Element unchanged, materials can't have changed
                foreach (var face in geometry.Faces)
                {
                    unchangedMaterials.Add(face.MaterialFront);
                    unchangedMaterials.Add(face.MaterialBack);
                }

                continue;
            }

            // The element was added or changed, check if any material changed
            foreach (var face in geometry.Faces)
            {
                addedMaterials.Add(face.MaterialFront);
                addedMaterials.Add(face.MaterialBack);
            }
        }

        // Done after the loop, so a material shared with any unchanged element is excluded however
        // many changed elements use it.
        addedMaterials.ExceptWith(unchangedMaterials);

        return addedMaterials;
    }

    public class AddedMaterialFilter
    {
        private readonly ExportedModelInstance _newRootInstance;
        private readonly AddedMaterialFilterCreator _parent;

        /// <summary>
        /// Returns true when a material should be read from the host, and false when the previous
        /// data can be reused.
        /// </summary>
        public Predicate<ExportId> Filter { get; private set; }
        /// <summary>
        /// Filled as a side effect of calling Filter, holding only rejected ids that were found in
        /// the old materials.
        /// </summary>
        public Dictionary<ExportId, WorldGraphMaterial> RetainedMaterials { get; } = new();

        public AddedMaterialFilter(ExportedModelInstance newRootInstance, AddedMaterialFilterCreator parent)
        {
            _newRootInstance = newRootInstance;
            _parent = parent;

            InitFilter();
        }

        private void InitFilter()
        {
            var addedAndChangedMaterials = GetPotentiallyChangedMaterials(_parent._oldRootInstance, _newRootInstance);

            Filter = (ExportId materialId) => {
                if (addedAndChangedMaterials.Contains(materialId))
                {
                    return true;
                }

                if (_parent._oldMaterials.TryGetValue(materialId, out var worldGraphMaterial))
                {
                    RetainedMaterials[materialId] = worldGraphMaterial;
                    return false;
                }

                // A material missing from the old set must be read even though no changed element
                // uses it.
                _parent._logger.LogDebug($"New material {materialId} is not used by changed elements.");
                return true;
            };
        }
    }
}
