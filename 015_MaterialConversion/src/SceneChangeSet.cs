/*
 * Holds one snapshot of scene differences as thirteen read-only collections: scene objects,
 * tessellation, materials and lights each with added and removed entries, object transform and
 * material-list changes, and assets added, modified and removed. Each property is get-only and
 * assigned once in the constructor. HasChanges lets a caller skip a set in which every collection
 * is empty.
 */
namespace MaterialConversion
{
    public sealed class SceneChangeSet
    {
        /// <summary>
        /// Removals are given as bare VgsId collections while additions carry full objects;
        /// TransformChange, MaterialListChange and SymbolRecord are the record types that
        /// ChangeDispatcher builds in LinkItemTransform, LinkItemGroup and ApplyItemStyle.
        /// </summary>
        public SceneChangeSet(System.Collections.Generic.IReadOnlyCollection<SceneNode> objectsAdded,
                              System.Collections.Generic.IReadOnlyCollection<Eltador.Sollavex.Plugin.Models.VgsId> objectsRemoved,
                              System.Collections.Generic.IReadOnlyCollection<TransformChange> objectsTransformChanged,
                              System.Collections.Generic.IReadOnlyCollection<MaterialListChange> objectsMaterialChanged,
                              System.Collections.Generic.IReadOnlyCollection<MeshObject> tessellationAdded,
                              System.Collections.Generic.IReadOnlyCollection<Eltador.Sollavex.Plugin.Models.VgsId> tessellationRemoved,
                              System.Collections.Generic.IReadOnlyCollection<SurfaceMaterial> materialsAdded,
                              System.Collections.Generic.IReadOnlyCollection<Eltador.Sollavex.Plugin.Models.VgsId> materialsRemoved,
                              System.Collections.Generic.IReadOnlyCollection<LightBase> lightsAdded,
                              System.Collections.Generic.IReadOnlyCollection<Eltador.Sollavex.Plugin.Models.VgsId> lightsRemoved,
                              System.Collections.Generic.IReadOnlyCollection<AssetObject> assetsAdded,
                              System.Collections.Generic.IReadOnlyCollection<SymbolRecord> assetsModified,
                              System.Collections.Generic.IReadOnlyCollection<Eltador.Sollavex.Plugin.Models.VgsId> assetsRemoved)
        {
            // Each argument is stored as the reference passed in, with no null check and no copy.
            ObjectsAdded = objectsAdded;
            ObjectsRemoved = objectsRemoved;
            ObjectsTransformChanged = objectsTransformChanged;
            ObjectsMaterialChanged = objectsMaterialChanged;
            TessellationAdded = tessellationAdded;
            TessellationRemoved = tessellationRemoved;
            MaterialsAdded = materialsAdded;
            MaterialsRemoved = materialsRemoved;
            LightsAdded = lightsAdded;
            LightsRemoved = lightsRemoved;
            AssetsAdded = assetsAdded;
            AssetsModified = assetsModified;
            AssetsRemoved = assetsRemoved;
        }

        public System.Collections.Generic.IReadOnlyCollection<SceneNode> ObjectsAdded { get; }
        public System.Collections.Generic.IReadOnlyCollection<Eltador.Sollavex.Plugin.Models.VgsId> ObjectsRemoved { get; }
        public System.Collections.Generic.IReadOnlyCollection<TransformChange> ObjectsTransformChanged { get; }
        public System.Collections.Generic.IReadOnlyCollection<MaterialListChange> ObjectsMaterialChanged { get; }
        public System.Collections.Generic.IReadOnlyCollection<MeshObject> TessellationAdded { get; }
        public System.Collections.Generic.IReadOnlyCollection<Eltador.Sollavex.Plugin.Models.VgsId> TessellationRemoved { get; }
        public System.Collections.Generic.IReadOnlyCollection<SurfaceMaterial> MaterialsAdded { get; }
        public System.Collections.Generic.IReadOnlyCollection<Eltador.Sollavex.Plugin.Models.VgsId> MaterialsRemoved { get; }
        public System.Collections.Generic.IReadOnlyCollection<LightBase> LightsAdded { get; }
        public System.Collections.Generic.IReadOnlyCollection<Eltador.Sollavex.Plugin.Models.VgsId> LightsRemoved { get; }
        public System.Collections.Generic.IReadOnlyCollection<AssetObject> AssetsAdded { get; }
        public System.Collections.Generic.IReadOnlyCollection<SymbolRecord> AssetsModified { get; }
        public System.Collections.Generic.IReadOnlyCollection<Eltador.Sollavex.Plugin.Models.VgsId> AssetsRemoved { get; }
        /// <summary>
        /// Returns true as soon as any of the thirteen collections is non-empty, and false only
        /// when all of them are empty.
        /// </summary>
        public bool HasChanges()
        {
            // The || operator evaluates left to right and stops at the first true term. If
            // ObjectsAdded has two entries, the other twelve counts are never read. If only
            // AssetsRemoved has one entry, all twelve earlier counts are read and found zero
            // before the last term returns true. A null collection throws NullReferenceException
            // only when the check reaches it.
            return ObjectsAdded.Count > 0 || ObjectsRemoved.Count > 0 ||
                   ObjectsTransformChanged.Count > 0 || ObjectsMaterialChanged.Count > 0 ||
                   TessellationAdded.Count > 0 || TessellationRemoved.Count > 0 ||
                   MaterialsAdded.Count > 0 || MaterialsRemoved.Count > 0 ||
                   LightsAdded.Count > 0 || LightsRemoved.Count > 0 ||
                   AssetsAdded.Count > 0 || AssetsModified.Count > 0 ||
                   AssetsRemoved.Count > 0;
        }
    }
}
