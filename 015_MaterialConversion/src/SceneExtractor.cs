/*
 * Reduces a log of change records to a snapshot of scene state. TrimTrailingBoundary can first cut
 * the log so it starts at its last global or deferred boundary record. BuildSnapshot then runs
 * five passes, one each for instances, tessellations, materials, lights and assets. Each pass
 * keeps the records its filter accepts, groups them by Id, and hands every group to an expander
 * that yields objects tagged with an ItemKind. The tagged items are split by tag and type into the
 * thirteen positional arguments of SceneChangeSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;
using Eltador.Sollavex.Plugin.Models;

namespace MaterialConversion
{
    internal static class SceneExtractor
    {
        /// <summary>
        /// Chooses which records belong to one category pass; it is called once per record before
        /// grouping.
        /// </summary>
        private delegate bool GroupFilter(ChangeRecord changeEvent);

        /// <summary>
        /// Turns all records sharing one Id, in input order, into zero or more tagged items.
        /// </summary>
        private delegate IEnumerable<Tuple<ItemKind, object>> GroupExpander(IGrouping<VgsId, ChangeRecord> changes);

        /// <summary>
        /// Tells BuildSnapshot which output list a yielded object goes to: Key carries a group's
        /// VgsId when WasRemoved judged it removed, Item a rebuilt object, and Transform, Material
        /// and Asset carry partial records.
        /// </summary>
        private enum ItemKind
        {
            None = 0,
            Item = 1,
            Transform = 2,
            Material = 3,
            Asset = 4,
            Key = 5,
        }

        public static IReadOnlyList<ChangeRecord> TrimTrailingBoundary(List<ChangeRecord> changeEvents)
        {
            // Keeps the tail starting at the later of the last GlobalChangeRecord and the last
            // DeferredChangeRecord, with that boundary record included. For 10 records with a
            // global one at 3 and a deferred one at 6, indices 6 to 9 come back. With neither,
            // both searches give -1 and the input list itself is returned, not a copy.
            var changes = changeEvents.FindLastIndex(e => e is GlobalChangeRecord);
            var sphereIndex = changeEvents.FindLastIndex(e => e is DeferredChangeRecord);
            var changesStartIndex = Math.Max(changes, sphereIndex);
            if(changesStartIndex >= 0)
            {
                return changeEvents.GetRange(changesStartIndex, changeEvents.Count - changesStartIndex);
            }
            return changeEvents;
        }

        public static SceneChangeSet BuildSnapshot(IReadOnlyList<ChangeRecord> changeEvents)
        {
            // Every pass scans the whole input, and record types matched by none of the filters
            // are ignored.
            var rawInstances = CollectItems(changeEvents, IsInstanceChange, ExpandInstances);
            var rawTessellations = CollectItems(changeEvents, IsTessellationChange, ExpandTessellations);
            var rawMaterials = CollectItems(changeEvents, IsMaterialChange, ExpandMaterials);
            var rawLights = CollectItems(changeEvents, IsLightChange, ExpandLights);
            var rawAssets = CollectItems(changeEvents, IsAssetChange, ExpandAssets);

            // ToList forces each lazy ItemsOfKind query here, so a tagged object of the wrong type
            // would throw InvalidCastException from Cast at this point.
            return new SceneChangeSet(
                ItemsOfKind<SceneNode>(rawInstances, ItemKind.Item).ToList(),
                ItemsOfKind<VgsId>(rawInstances, ItemKind.Key).ToList(),
                ItemsOfKind<TransformChange>(rawInstances, ItemKind.Transform).ToList(),
                ItemsOfKind<MaterialListChange>(rawInstances, ItemKind.Material).ToList(),
                ItemsOfKind<MeshObject>(rawTessellations, ItemKind.Item).ToList(),
                ItemsOfKind<VgsId>(rawTessellations, ItemKind.Key).ToList(),
                ItemsOfKind<SurfaceMaterial>(rawMaterials, ItemKind.Item).ToList(),
                ItemsOfKind<VgsId>(rawMaterials, ItemKind.Key).ToList(),
                ItemsOfKind<LightBase>(rawLights, ItemKind.Item).ToList(),
                ItemsOfKind<VgsId>(rawLights, ItemKind.Key).ToList(),
                ItemsOfKind<AssetObject>(rawAssets, ItemKind.Item).ToList(),
                ItemsOfKind<SymbolRecord>(rawAssets, ItemKind.Asset).ToList(),
                ItemsOfKind<VgsId>(rawAssets, ItemKind.Key).ToList());
        }

        private static List<Tuple<ItemKind, object>> CollectItems(IReadOnlyList<ChangeRecord> changeEvents, GroupFilter filter, GroupExpander selector)
        {
            // GroupBy keeps groups in order of each Id's first appearance and keeps records within
            // a group in input order. The expanders rely on that order when they reverse a group
            // to read it newest first.
            return (from changes in changeEvents.Where(e => filter(e)).GroupBy(e => e.Id)
                    from item in selector(changes)
                    select item).ToList();
        }

        private static IEnumerable<T> ItemsOfKind<T>(IEnumerable<Tuple<ItemKind, object>> items, ItemKind kind)
        {
            return (from item in items
                    where item.Item1 == kind
                    select item.Item2).Cast<T>();
        }

        /// <summary>
        /// Each filter is a plain type test with is, so subclasses of a listed type pass too.
        /// </summary>
        private static bool IsInstanceChange(ChangeRecord e)
        {
            return e is TessellationChange || e is ObjectAdded || e is MaterialListChange || e is TransformChange;
        }

        private static bool IsTessellationChange(ChangeRecord e)
        {
            return e is ComponentAdded || e is SubpartRemoved || e is SubpartsChange;
        }

        private static bool IsMaterialChange(ChangeRecord e)
        {
            return e is MaterialFetch || e is ObjectRemoved || e is SurfaceMaterial2;
        }

        private static bool IsLightChange(ChangeRecord e)
        {
            return e is ViewRecord || e is PlaceholderChange || e is LightChange;
        }

        private static bool IsAssetChange(ChangeRecord e)
        {
            return e is SymbolInstanceRecord || e is SymbolRecord || e is MaterialRecord;
        }

        private static bool WasRemoved<TAdded, TRemoved>(IEnumerable<ChangeRecord> changes)
        {
            // Counts TAdded as +1 and TRemoved as -1, skips other records, and notes which of the
            // two kinds came first. The result is true only when the count ends negative, or ends
            // at zero with a TRemoved first. [TRemoved] and [TRemoved, TAdded] give true, while
            // [TAdded, TRemoved], [TAdded] and a group with neither give false.
            var balance = 0;
            object first = null;
            foreach (var e in changes)
            {
                if (e is TAdded)
                {
                    balance++;
                }
                else if (e is TRemoved)
                {
                    balance--;
                }
                else
                {
                    continue;
                }
                if (first == null)
                {
                    first = e;
                }
            }
            return !(balance > 0 || balance == 0 && first is TAdded || first == null);
        }

        private static IEnumerable<Tuple<ItemKind, object>> ExpandInstances(IGrouping<VgsId, ChangeRecord> changes)
        {
            if (WasRemoved<TessellationChange, ObjectAdded>(changes))
            {
                yield return Tuple.Create(ItemKind.Key, (object)changes.Key);
            }
            // Only records after the last ObjectAdded count, taken newest first, and the
            // FirstOfType lookups below search that list. For [ObjectAdded, TessellationChange],
            // WasRemoved has already yielded the Key, yet the tessellation still yields an Item,
            // so one id can land in both lists.
            var reversedChanges = changes.Reverse().TakeWhile(e => !(e is ObjectAdded)).ToList();
            var tessellation = EnumerableExtensions.FirstOfType<TessellationChange>(reversedChanges);
            // With a tessellation the group becomes one full SceneNode, and its transform and
            // material records are not yielded separately. A missing transform becomes identity
            // and missing materials become an empty array.
            if (tessellation != null)
            {
                var instance = new SceneNode(changes.Key)
                {
                    TessellationId = tessellation.TessellationId,
                    Transform = GetSourceTransform(reversedChanges),
                    MaterialIds = GetSourceMaterials(reversedChanges)
                };
                yield return Tuple.Create(ItemKind.Item, (object)instance);
                yield break;
            }
            // Without a tessellation only partial updates come out, each tagged so it reaches its
            // own list.
            var transform = EnumerableExtensions.FirstOfType<TransformChange>(reversedChanges);
            if (transform != null)
            {
                yield return Tuple.Create(ItemKind.Transform, (object)transform);
            }
            var materials = EnumerableExtensions.FirstOfType<MaterialListChange>(reversedChanges);
            if (materials != null)
            {
                yield return Tuple.Create(ItemKind.Material, (object)materials);
            }
        }

        private static IEnumerable<Tuple<ItemKind, object>> ExpandTessellations(IGrouping<VgsId, ChangeRecord> changes)
        {
            if (WasRemoved<ComponentAdded, SubpartRemoved>(changes))
            {
                yield return Tuple.Create(ItemKind.Key, (object)changes.Key);
            }
            var reversedOrder = changes.Reverse().TakeWhile(e => !(e is SubpartRemoved)).ToList();
            // A mesh is rebuilt only if a ComponentAdded lies after the last SubpartRemoved; a
            // SubpartsChange on its own yields nothing.
            if (reversedOrder.Any(e => e is ComponentAdded))
            {
                var tessellation = new MeshObject(changes.Key)
                {
                    Subparts = GetSourceSubparts(reversedOrder)
                };
                yield return Tuple.Create(ItemKind.Item, (object)tessellation);
            }
        }

        private static IEnumerable<Tuple<ItemKind, object>> ExpandMaterials(IGrouping<VgsId, ChangeRecord> changes)
        {
            if (WasRemoved<MaterialFetch, ObjectRemoved>(changes))
            {
                yield return Tuple.Create(ItemKind.Key, (object)changes.Key);
            }
            var reversedOrder = changes.Reverse().TakeWhile(e => !(e is ObjectRemoved)).ToList();
            var assetMaterial = EnumerableExtensions.FirstOfType<MaterialFetch>(reversedOrder);
            // A group with no MaterialFetch after the last ObjectRemoved yields at most the Key.
            if (assetMaterial == null)
            {
                yield break;
            }
            var assetData = EnumerableExtensions.FirstOfType<SurfaceMaterial2>(reversedOrder);
            // GetAwaiter().GetResult() blocks the enumeration until FetchMaterial completes and
            // rethrows its exception, which then surfaces from the ToList in CollectItems. A
            // SurfaceMaterial2 in the window supplies the color, map and amplitude values;
            // otherwise only the id, the name and the fetched data are passed.
            var materialAsset = assetData != null ? new SurfaceMaterial(assetMaterial.Id, assetMaterial.Name, assetData.Color, assetData.Diffuse, assetData.Mask, assetData.Bump, assetData.BumpAmplitude, assetData.Reflection, assetData.ReflectionAmplitude, assetData.ReflectionRoughness, assetMaterial.FetchMaterial.GetAwaiter().GetResult()) :
                new SurfaceMaterial(assetMaterial.Id, assetMaterial.Name, assetMaterial.FetchMaterial.GetAwaiter().GetResult());
            yield return Tuple.Create(ItemKind.Item, (object)materialAsset);
        }

        private static IEnumerable<Tuple<ItemKind, object>> ExpandLights(IGrouping<VgsId, ChangeRecord> changes)
        {
            if (WasRemoved<ViewRecord, PlaceholderChange>(changes))
            {
                yield return Tuple.Create(ItemKind.Key, (object)changes.Key);
            }
            var reversedOrder = changes.Reverse().TakeWhile(e => !(e is PlaceholderChange)).ToList();
            // A light needs a ViewRecord after the last PlaceholderChange. With a ViewRecord but
            // no LightChange, nothing besides a possible Key is yielded.
            if (!reversedOrder.Any(e => e is ViewRecord))
            {
                yield break;
            }
            var light = EnumerableExtensions.FirstOfType<LightChange>(reversedOrder);
            if (light != null)
            {
                yield return Tuple.Create(ItemKind.Item, (object)light.Light);
            }
        }

        private static IEnumerable<Tuple<ItemKind, object>> ExpandAssets(IGrouping<VgsId, ChangeRecord> changes)
        {
            if (WasRemoved<SymbolInstanceRecord, MaterialRecord>(changes))
            {
                yield return Tuple.Create(ItemKind.Key, (object)changes.Key);
            }
            var reversedOrder = changes.Reverse().TakeWhile(e => !(e is MaterialRecord)).ToList();
            // The asset object and the symbol record are looked up independently, so a group can
            // yield both, either or neither.
            var instance = EnumerableExtensions.FirstOfType<SymbolInstanceRecord>(reversedOrder);
            if (instance != null)
            {
                yield return Tuple.Create(ItemKind.Item, (object)instance.AssetObject);
            }
            var symbol = EnumerableExtensions.FirstOfType<SymbolRecord>(reversedOrder);
            if (symbol != null)
            {
                yield return Tuple.Create(ItemKind.Asset, (object)symbol);
            }
        }

        private static dmat4 GetSourceTransform(IEnumerable<ChangeRecord> changeEvents)
        {
            // Falls back to dmat4.Identity when the given records hold no TransformChange, so the
            // node is left untransformed.
            var tMatrix = EnumerableExtensions.FirstOfType<TransformChange>(changeEvents);
            if (tMatrix != null)
            {
                return tMatrix.Transform;
            }

            return dmat4.Identity;
        }

        private static VgsId[] GetSourceMaterials(IEnumerable<ChangeRecord> changeEvents)
        {
            var mats = EnumerableExtensions.FirstOfType<MaterialListChange>(changeEvents);
            // The null-conditional covers both a missing record and a record whose MaterialIds is
            // null, giving an empty array either way.
            return mats?.MaterialIds ?? new VgsId[0];
        }

        private static MeshPart[] GetSourceSubparts(IEnumerable<ChangeRecord> changeEvents)
        {
            var subparts = EnumerableExtensions.FirstOfType<SubpartsChange>(changeEvents);
            // Same fallback as for materials: no SubpartsChange, or a null Subparts, gives an
            // empty array.
            return subparts?.Subparts ?? new MeshPart[0];
        }
    }
}
