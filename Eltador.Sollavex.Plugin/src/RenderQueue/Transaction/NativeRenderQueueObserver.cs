/*
 * Each callback first copies its in parameters and native data into managed values, then stores
 * its change through Progress, which reports progress only after the change is kept. All
 * bookkeeping runs under one lock, so callbacks arriving on several threads are serialized. A
 * block begin empties the per-block collections, and the block end empties them again whether or
 * not the transaction could be built. Ids of materials, objects and lights that survive blocks
 * decide whether a later removal or modification must be reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Geolocation;
using Eltador.Sollavex.Plugin.Material.Conversion;
using Eltador.Sollavex.Plugin.Models;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using GlmSharp;
using EltadorMaterial = Eltador.Sollavex.Plugin.Api.Marshaling.EltadorMaterial;
using LightBrightnessUnit = Eltador.Sollavex.Plugin.RenderQueue.Models.LightBrightnessUnit;
using NativeMaterial = Eltador.Sollavex.Plugin.Api.Marshaling.NativeMaterial;
using SollavexCamera = Eltador.Sollavex.Plugin.Models.SollavexCamera;
using VgsId = Eltador.Sollavex.Plugin.RenderQueue.Models.VgsId;

namespace Eltador.Sollavex.Plugin.RenderQueue.Transaction
{
    /// <summary>
    /// Receives the host's render queue callbacks (VgsDelegateContainer) and collects the changes
    /// between a change block's begin and end into one RenderQueueTransaction for the transaction
    /// observer. Materials, objects and lights are remembered across blocks, so a later block can
    /// modify what an earlier one added. No callback lets an exception through to the host.
    /// </summary>
    public class NativeRenderQueueObserver
    {
        private readonly IRenderQueueTransactionObserver _transactionObserver;
        private readonly IRenderQueueOpenCloseObserver _renderQueue;
        private readonly int _vwYear;
        /// <summary>
        /// Finds a host material by name when a callback carries no host data.
        /// </summary>
        private readonly INativeMaterialCache _nativeMaterialCache;
        private readonly ILayerCache _layerCache;
        private readonly ILogger _logger;
        /// <summary>
        /// Guards every collection below; Guarded takes it for each callback.
        /// </summary>
        private readonly object _lock = new();

        // Known across blocks.
        private readonly Dictionary<VgsId, SollavexMaterialAdded> _materials = new();
        /// <summary>
        /// Ids of objects added and not yet removed; OnObjectRemove reports a removal only for
        /// these.
        /// </summary>
        private readonly HashSet<VgsId> _objects = new();
        /// <summary>
        /// Ids of lights the host has announced or set; SetLight uses it to tell a replacement from
        /// a first addition.
        /// </summary>
        private readonly HashSet<VgsId> _lights = new();

        // Collected within the current block.
        private readonly Dictionary<VgsId, SollavexObjectAdded> _objectsAdded = new();
        /// <summary>
        /// The last transform and material list per object within the block. Entries for objects
        /// added in the same block fold into the added object instead of being reported as
        /// modifications.
        /// </summary>
        private readonly Dictionary<VgsId, dmat4> _objectTransforms = new();
        private readonly Dictionary<VgsId, VgsId[]> _objectMaterials = new();
        private readonly List<VgsId> _objectsRemoved = new();
        /// <summary>
        /// Subparts collected for tessellations between a begin and an end.
        /// </summary>
        private readonly Dictionary<VgsId, List<TessellationSubpart>> _tessellationsInProgress = new();
        /// <summary>
        /// Finished tessellations of this block; OnTessellationModifyEnd replaces an earlier entry
        /// with the same id.
        /// </summary>
        private readonly List<Tessellation> _tessellationsAdded = new();
        private readonly List<VgsId> _tessellationsRemoved = new();
        /// <summary>
        /// Keyed by id, so a second modification of a material within the block replaces the first.
        /// </summary>
        private readonly Dictionary<VgsId, RenderQueueMaterial> _materialsAdded = new();
        private readonly List<VgsId> _materialsRemoved = new();
        /// <summary>
        /// Pending light data, keyed by id, so the last modification in the block wins.
        /// </summary>
        private readonly Dictionary<VgsId, SollavexLightBase> _lightsAdded = new();
        private readonly List<VgsId> _lightsRemoved = new();
        private readonly List<AssetHierarchy> _assetsAdded = new();
        private readonly List<AssetHierarchy> _assetsModified = new();
        private readonly List<AssetHierarchy> _assetsRemoved = new();
        private readonly List<SollavexHeliodonAdded> _heliodonsAdded = new();
        private readonly List<SollavexHeliodonRemoved> _heliodonsRemoved = new();
        /// <summary>
        /// Set only by OnCameraModify; stays null when the camera did not change in the block.
        /// </summary>
        private SollavexCamera? _camera;

        public NativeRenderQueueObserver(IRenderQueueTransactionObserver transactionObserver, IRenderQueueOpenCloseObserver renderQueue,
            int vwYear, INativeMaterialCache nativeMaterialCache, ILayerCache layerCache, ILogger logger)
        {
            _transactionObserver = transactionObserver;
            _renderQueue = renderQueue;
            _vwYear = vwYear;
            _nativeMaterialCache = nativeMaterialCache;
            _layerCache = layerCache;
            _logger = logger;
        }

        #region Listener and change blocks

        /// <summary>
        /// Opening notifies the transaction observer before the other observer, and closing keeps
        /// the same order.
        /// </summary>
        public void OnListenerSetup(in EventMetadata metadata) => Guarded(() =>
        {
            _transactionObserver.OnRenderQueueOpened();
            _renderQueue.OnRenderQueueOpened();
        });

        public void OnListenerSetdown(in EventMetadata metadata) => Guarded(() =>
        {
            _transactionObserver.OnRenderQueueClosed();
            _renderQueue.OnRenderQueueClosed();
        });

        public void OnChangeBlockBegin(in EventMetadata metadata, in VgsId changeId)
        {
            // An in parameter cannot be captured by a lambda, so it is copied into a local first;
            // the callbacks below do the same.
            var m = metadata;
            Guarded(() =>
            {
                // Changes recorded before this begin, outside any block, are discarded.
                ClearBlock();
                _transactionObserver.OnTransactionStarted(m);
            });
        }

        public void OnChangeBlockEnd(in EventMetadata metadata, in VgsId changeId)
        {
            var m = metadata;
            Guarded(() =>
            {
                RenderQueueTransaction transaction;
                try
                {
                    // If building fails, the observer is told the transaction was aborted, and the
                    // exception goes on to Guarded, which logs it; nothing is committed.
                    transaction = CreateTransaction();
                }
                catch
                {
                    _transactionObserver.OnTransactionAborted(m);
                    throw;
                }
                finally
                {
                    // Runs on both paths, so the next block starts empty. The transaction already
                    // holds arrays made by ToArray, so clearing does not change it.
                    ClearBlock();
                }

                // Committed only after a successful build; an exception from the observer here is
                // also logged and swallowed by Guarded.
                _transactionObserver.OnTransactionCommitted(m, transaction);
            });
        }

        private RenderQueueTransaction CreateTransaction()
        {
            // Transform and material changes of objects added in this block go into the added
            // objects; the others are reported as modifications.
            var objectsAdded = _objectsAdded.Values.Select(o => new SollavexObject(o.Id, o.TessellationId,
                _objectMaterials.GetValueOrDefault(o.Id, Array.Empty<VgsId>()),
                _objectTransforms.GetValueOrDefault(o.Id, dmat4.Identity), o.ProxyData)).ToArray();

            // Tessellations still open at the end of the block are committed with what they have.
            foreach (var (id, subparts) in _tessellationsInProgress)
            {
                // This adds to _tessellationsAdded itself, which ClearBlock empties right after.
                _tessellationsAdded.Add(new Tessellation(id, subparts.ToArray()));
            }

            return new RenderQueueTransaction
            {
                WorldTreeDelta = new SollavexWorldTreeDelta
                {
                    ObjectsAdded = objectsAdded,
                    ObjectsRemoved = _objectsRemoved.ToArray(),
                    ObjectsTransformChanged = _objectTransforms.Where(p => !_objectsAdded.ContainsKey(p.Key))
                        .Select(p => new SollavexObjectTransformModified(p.Key, p.Value)).ToArray(),
                    ObjectsMaterialChanged = _objectMaterials.Where(p => !_objectsAdded.ContainsKey(p.Key))
                        .Select(p => new SollavexObjectMaterialsModified(p.Key, p.Value)).ToArray(),
                    TessellationAdded = _tessellationsAdded.ToArray(),
                    TessellationRemoved = _tessellationsRemoved.ToArray(),
                    MaterialsAdded = _materialsAdded.Values.ToArray(),
                    MaterialsRemoved = _materialsRemoved.ToArray(),
                    LightsAdded = _lightsAdded.Values.ToArray(),
                    LightsRemoved = _lightsRemoved.ToArray(),
                    AssetsAdded = _assetsAdded.ToArray(),
                    AssetsModified = _assetsModified.ToArray(),
                    AssetsRemoved = _assetsRemoved.ToArray()
                },
                HeliodonsAdded = _heliodonsAdded.ToArray(),
                HeliodonsRemoved = _heliodonsRemoved.ToArray(),
                Camera = _camera
            };
        }

        /// <summary>
        /// Clears only per-block data; _materials, _objects and _lights are kept.
        /// </summary>
        private void ClearBlock()
        {
            _objectsAdded.Clear();
            _objectTransforms.Clear();
            _objectMaterials.Clear();
            _objectsRemoved.Clear();
            _tessellationsInProgress.Clear();
            _tessellationsAdded.Clear();
            _tessellationsRemoved.Clear();
            _materialsAdded.Clear();
            _materialsRemoved.Clear();
            _lightsAdded.Clear();
            _lightsRemoved.Clear();
            _assetsAdded.Clear();
            _assetsModified.Clear();
            _assetsRemoved.Clear();
            _heliodonsAdded.Clear();
            _heliodonsRemoved.Clear();
            _camera = null;
        }

        #endregion

        #region Camera and heliodons

        public void OnCameraModify(in EventMetadata metadata, in Api.Marshaling.Camera camera)
        {
            var c = camera;
            // Each camera callback replaces the previous one, so only the last camera of the block
            // is committed.
            Progress(metadata, () => _camera = new SollavexCamera(c.Position, c.Forward, c.Up, c.ViewPlane, c.ViewPlaneDistance));
        }

        public void OnHeliodonAdd(in EventMetadata metadata, in VgsId heliodonId, in NativeViewApi.RawHeliodon rawHeliodon)
        {
            var id = heliodonId;
            var raw = rawHeliodon.Unmarshal();
            Progress(metadata, () =>
            {
                // The parsed heliodon's own id becomes InternalIndex, while the host's VgsId
                // identifies the entry in the transaction.
                var heliodon = HeliodonParser.Parse(raw);
                // An unreadable heliodon is passed on as null, which the transaction observer
                // treats as a removal.
                _heliodonsAdded.Add(new SollavexHeliodonAdded(id, heliodon == null
                    ? null
                    : new SollavexHeliodon
                    {
                        InternalIndex = heliodon.Id,
                        Name = heliodon.Name,
                        Active = heliodon.IsActive,
                        LocalTime = heliodon.LocalTime,
                        Latitude = heliodon.Latitude,
                        Longitude = heliodon.Longitude,
                        NorthAngle = heliodon.NorthAngle
                    }));
            });
        }

        public void OnHeliodonRemove(in EventMetadata metadata, in VgsId heliodonId)
        {
            var id = heliodonId;
            // Removals and additions go into separate lists, so the same id can appear in both
            // within one block.
            Progress(metadata, () => _heliodonsRemoved.Add(new SollavexHeliodonRemoved(id)));
        }

        #endregion

        #region Assets

        public void OnAssetAdd(in EventMetadata metadata, in NativeRenderQueueApi.AssetHierarchy assetHierarchy)
        {
            // Assets are appended without removing duplicates, so a hierarchy reported twice
            // appears twice in the transaction.
            var asset = assetHierarchy.Unmarshal();
            Progress(metadata, () => _assetsAdded.Add(asset));
        }

        public void OnAssetModify(in EventMetadata metadata, in NativeRenderQueueApi.AssetHierarchy assetHierarchy)
        {
            var asset = assetHierarchy.Unmarshal();
            Progress(metadata, () => _assetsModified.Add(asset));
        }

        public void OnAssetRemove(in EventMetadata metadata, in NativeRenderQueueApi.AssetHierarchy assetHierarchy)
        {
            var asset = assetHierarchy.Unmarshal();
            Progress(metadata, () => _assetsRemoved.Add(asset));
        }

        #endregion

        #region Lights

        public void OnLightAdd(in EventMetadata metadata, in VgsId lightId)
        {
            var id = lightId;
            // Only announces the id; the light's data arrives through one of the modify callbacks,
            // and a light that never gets one is not exported.
            Progress(metadata, () => _lights.Add(id));
        }

        public void OnLightModifySpot(in EventMetadata metadata, in VgsId lightId, double brightness, LightBrightnessUnit unit,
            in dvec3 position, in dvec3 direction, in dvec3 color, double innerAngle, double outerAngle)
        {
            // Each modify callback builds the complete light from its own arguments, so the last
            // call for an id fully replaces earlier data.
            var light = new SollavexSpotLight(lightId, brightness, unit, color, position, direction, innerAngle, outerAngle);
            Progress(metadata, () => SetLight(light));
        }

        public void OnLightModifyPoint(in EventMetadata metadata, in VgsId lightId, double brightness, LightBrightnessUnit unit,
            in dvec3 position, in dvec3 color)
        {
            var light = new SollavexPointLight(lightId, brightness, unit, color, position);
            Progress(metadata, () => SetLight(light));
        }

        public void OnLightModifyMesh(in EventMetadata metadata, in VgsId lightId, double brightness, LightBrightnessUnit unit,
            in dmat4 transform, in dvec3 color, in VgsId tessellationId, in UnmanagedSpan<VgsId> materialIds)
        {
            // The material ids and, below, the IES profile are copied out of their unmanaged spans
            // into arrays before the light is stored.
            var light = new SollavexMeshLight(lightId, brightness, unit, color, transform, tessellationId, materialIds.ToArray());
            Progress(metadata, () => SetLight(light));
        }

        public void OnLightModifyIes(in EventMetadata metadata, in VgsId lightId, double brightness, LightBrightnessUnit unit,
            in dmat4 transform, in dvec3 color, in UnmanagedSpan<byte> iesProfile)
        {
            var light = new SollavexIesLight(lightId, brightness, unit, color, transform, iesProfile.ToArray());
            Progress(metadata, () => SetLight(light));
        }

        public void OnLightRemove(in EventMetadata metadata, in VgsId lightId)
        {
            var id = lightId;
            Progress(metadata, () =>
            {
                // Forgets the id and any pending data, and always records a removal, even for a
                // light that never reached a transaction.
                _lights.Remove(id);
                _lightsAdded.Remove(id);
                _lightsRemoved.Add(id);
            });
        }

        /// <summary>
        /// A light that was already exported is replaced: removed and added again.
        /// </summary>
        private void SetLight(SollavexLightBase light)
        {
            // A light known from an earlier block and untouched in this one gets a removal
            // followed by its new data. A second modification in the same block only overwrites
            // the pending data. A light removed earlier in the block and set again keeps its
            // single removal and gains an addition.
            if (_lights.Add(light.Id) == false && !_lightsAdded.ContainsKey(light.Id) && !_lightsRemoved.Contains(light.Id))
            {
                _lightsRemoved.Add(light.Id);
            }

            _lightsAdded[light.Id] = light;
        }

        #endregion

        #region Materials

        public unsafe void OnMaterialAdd(in EventMetadata metadata, in VgsId materialId, in UnmanagedSpan<char> materialName,
            NativeMaterial* vwMaterial, EltadorMaterial* ensMaterial, MaterialAttachedImages* attachedImages)
        {
            var id = materialId;
            var name = materialName.GetString();
            Eltador.Sollavex.Plugin.Models.NativeMaterial nativeMaterial = null;
            // Host data is unmarshalled only when the host passes a material. Attached Eltador
            // data is read only together with it, with default images when none are passed.
            if (vwMaterial != null)
            {
                nativeMaterial = vwMaterial->Unmarshal();
                if (ensMaterial != null)
                {
                    nativeMaterial.Attached = ensMaterial->Unmarshal(nativeMaterial.Name, attachedImages != null ? *attachedImages : default);
                }
            }

            Progress(metadata, () =>
            {
                // Without host data the material is looked up by name in the document's materials.
                nativeMaterial ??= _nativeMaterialCache.GetNativeMaterial(name);
                // Adding only remembers the material across blocks; it reaches a transaction once
                // OnMaterialModify records it. A later add with the same id replaces the entry.
                _materials[id] = new SollavexMaterialAdded(id, name, nativeMaterial);
            });
        }

        public void OnMaterialModify(in EventMetadata metadata, in VgsId materialId, in dvec4 color, Eltador.Marshaling.Bool repeatHorizontal,
            Eltador.Marshaling.Bool repeatVertical, in RawBitmapImage diffuse, in RawBitmapImage mask, in RawBitmapImage bump,
            double bumpAmplitude, in RawBitmapImage reflection, double reflectionAmplitude, double reflectionRoughness)
        {
            var id = materialId;
            // A material never added is named by the string form of its id, which also prefixes
            // its texture names.
            var name = _materials.TryGetValue(id, out var known) ? known.Name : id.ToString();

            // The bitmaps are valid only during the callback, so they are copied right away.
            var modified = new SollavexMaterialModified(id, color,
                TextureExtensions.ConverToBitmapTexture(diffuse, $"{name}_Diffuse", _logger),
                TextureExtensions.ConverToBitmapTexture(mask, $"{name}_Mask", _logger),
                TextureExtensions.ConverToBitmapTexture(bump, $"{name}_Bump", _logger),
                bumpAmplitude,
                TextureExtensions.ConverToBitmapTexture(reflection, $"{name}_Reflection", _logger),
                reflectionAmplitude,
                reflectionRoughness);

            Progress(metadata, () =>
            {
                // Host data from the add wins; otherwise the document's material of that name is
                // looked up.
                var nativeMaterial = known?.NativeMaterial ?? _nativeMaterialCache.GetNativeMaterial(name);
                _materialsAdded[id] = new RenderQueueMaterial(id, name, nativeMaterial, modified);
            });
        }

        public void OnMaterialRemove(in EventMetadata metadata, in VgsId materialId)
        {
            var id = materialId;
            Progress(metadata, () =>
            {
                // Forgets the material everywhere and always records a removal, even if it was
                // never modified.
                _materials.Remove(id);
                _materialsAdded.Remove(id);
                _materialsRemoved.Add(id);
            });
        }

        #endregion

        #region Objects

        public void OnObjectAdd(in EventMetadata metadata, in VgsId objectId, in VgsId tessellationId, in Optional<Api.Marshaling.ObjectProxyData> proxyData)
        {
            // Proxy data is unmarshalled only when present; otherwise it is null.
            var added = new SollavexObjectAdded(objectId, tessellationId, proxyData.HasValue ? proxyData.Value.Unmarshal() : null);
            Progress(metadata, () =>
            {
                _objects.Add(added.Id);
                // A second add with the same id in one block replaces the first.
                _objectsAdded[added.Id] = added;
            });
        }

        public void OnObjectModifyMaterial(in EventMetadata metadata, in VgsId objectId, in UnmanagedSpan<VgsId> materialIds)
        {
            var id = objectId;
            var ids = materialIds.ToArray();
            // Replaces any earlier material list for the object in this block; CreateTransaction
            // decides whether the list belongs to an added object or a modification.
            Progress(metadata, () => _objectMaterials[id] = ids);
        }

        public void OnObjectModifyTransform(in EventMetadata metadata, in VgsId objectId, in dmat4 transform)
        {
            var id = objectId;
            var t = transform;
            Progress(metadata, () => _objectTransforms[id] = t);
        }

        public void OnObjectRemove(in EventMetadata metadata, in VgsId objectId)
        {
            var id = objectId;
            Progress(metadata, () =>
            {
                // An object added and removed in the same block is not reported at all. One known
                // from an earlier block is reported as removed, and an unknown id reports nothing.
                // Pending transform and material changes are dropped in every case.
                var wasAddedInBlock = _objectsAdded.Remove(id);
                _objectTransforms.Remove(id);
                _objectMaterials.Remove(id);
                if (_objects.Remove(id) && !wasAddedInBlock)
                {
                    _objectsRemoved.Add(id);
                }
            });
        }

        #endregion

        #region Tessellations

        public void OnTessellationAdd(in EventMetadata metadata, in VgsId tessellationId)
        {
            var id = tessellationId;
            // Adding and starting a modification both begin an empty list, discarding any subparts
            // already collected for that id in this block.
            Progress(metadata, () => _tessellationsInProgress[id] = new List<TessellationSubpart>());
        }

        public void OnTessellationModifyBegin(in EventMetadata metadata, in VgsId tessellationId)
        {
            var id = tessellationId;
            Progress(metadata, () => _tessellationsInProgress[id] = new List<TessellationSubpart>());
        }

        public void OnTessellationModifySubpart(in EventMetadata metadata, in VgsId tessellationId, in UnmanagedSpan<dvec3> positions,
            in UnmanagedSpan<dvec3> normals, in UnmanagedSpan<dvec2> uvs, in UnmanagedSpan<ivec3> triangles)
        {
            var id = tessellationId;
            var subpart = new TessellationSubpart(triangles.ToArray(), positions.ToArray(), normals.ToArray(), uvs.ToArray());
            Progress(metadata, () =>
            {
                // A subpart without a preceding begin starts its own list, so its data is kept.
                if (!_tessellationsInProgress.TryGetValue(id, out var subparts))
                {
                    _tessellationsInProgress[id] = subparts = new List<TessellationSubpart>();
                }

                subparts.Add(subpart);
            });
        }

        public void OnTessellationModifyEnd(in EventMetadata metadata, in VgsId tessellationId)
        {
            var id = tessellationId;
            Progress(metadata, () =>
            {
                // An end without a matching begin does nothing; otherwise the finished
                // tessellation replaces any earlier entry for the id from this block.
                if (_tessellationsInProgress.Remove(id, out var subparts))
                {
                    _tessellationsAdded.RemoveAll(t => t.Id == id);
                    _tessellationsAdded.Add(new Tessellation(id, subparts.ToArray()));
                }
            });
        }

        public void OnTessellationRemove(in EventMetadata metadata, in VgsId tessellationId)
        {
            var id = tessellationId;
            Progress(metadata, () =>
            {
                // Drops pending and finished data for the id and records the removal.
                _tessellationsInProgress.Remove(id);
                _tessellationsAdded.RemoveAll(t => t.Id == id);
                _tessellationsRemoved.Add(id);
            });
        }

        #endregion

        private void Progress(in EventMetadata metadata, Action collect)
        {
            var m = metadata;
            Guarded(() =>
            {
                // The change is stored before progress is reported; if storing throws, no progress
                // is reported and the exception is only logged.
                collect();
                _transactionObserver.OnTransactionProgress(m);
            });
        }

        private void Guarded(Action action)
        {
            try
            {
                // Taken inside the try, so an exception from the action releases the lock, is
                // logged, and never reaches the host.
                lock (_lock)
                {
                    action();
                }
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }
    }
}
