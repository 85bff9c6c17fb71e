/*
 * Keeps the plugin's exported scene (camera, sun position and world geometry with materials) in
 * step with render-queue transaction events, and passes each old/new snapshot pair to an export
 * context. Start, progress, commit and abort callbacks drive the context under one lock, and a
 * commit rebuilds ExportedData from the transaction's camera, heliodon and world-tree changes.
 * Layer-visibility and material-rename events outside the queue change the same state, then run a
 * synthetic transaction so the context still sees a before/after pair. The transaction callbacks
 * rely on OnRenderQueueOpened having run first, because until then no export context exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.Views;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Camera;
using Eltador.Sollavex.Plugin.Geolocation;
using Eltador.Sollavex.Plugin.Material.Conversion;
using Eltador.Sollavex.Plugin.Models;
using Eltador.Sollavex.Plugin.RenderQueue.Export;
using Eltador.Sollavex.Plugin.RenderQueue.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue.Transaction
{
    public class RenderQueueTransactionObserver : IRenderQueueTransactionObserver, IRenderQueueOpenCloseObserver
    {
        /// <summary>
        /// Serialises every callback and public mutator, so ExportedData, the world tree and the
        /// transaction flag are never changed by two threads at once.
        /// </summary>
        private readonly object _exportLock = new object();
        private readonly ISollavexModifiableWorldTree _worldTree;
        private readonly ISollavexModifiableMaterialsCollection _materialCollection;
        private readonly ISollavexCameraParser _cameraParser;
        private readonly ILogger _logger;

        /// <summary>
        /// Heliodons known so far, keyed by render-queue id, which the sun position is chosen from
        /// on each commit.
        /// </summary>
        private readonly Dictionary<VgsId, SollavexHeliodon> _heliodons = new();

        /// <summary>
        /// The heliodon behind the current sun position; null when none is active.
        /// </summary>
        private SollavexHeliodon _activeHeliodon;
        /// <summary>
        /// The raw camera last parsed, kept so an approximately equal camera in a later transaction
        /// can reuse the parsed result.
        /// </summary>
        private SollavexCamera? _activeCamera;

        /// <summary>
        /// Starts with every part null, so the first commit always builds the world, because
        /// UpdateWorld only reuses a non-null world.
        /// </summary>
        public ExportedData ExportedData { get; private set; } = new ExportedData(null, null, null);
        private readonly Func<IExportContext> _exportContextFactory;
        private IExportContext _currentExportContext;
        /// <summary>
        /// True between a start callback and its commit or abort; it decides whether progress is
        /// forwarded and how SimulateTransaction behaves.
        /// </summary>
        private bool _transactionRunning;

        public RenderQueueTransactionObserver(Func<IExportContext> exportContextFactory, ISollavexModifiableWorldTree worldTree,
            ISollavexModifiableMaterialsCollection materialCollection, ISollavexCameraParser cameraParser, ILogger logger)
        {
            _exportContextFactory = exportContextFactory;

            _worldTree = worldTree;
            _materialCollection = materialCollection;
            _cameraParser = cameraParser;
            _logger = logger;
            // Seeds the tree with the special root instance and root definition, carrying the
            // world transformation, so later deltas have a root to attach to.
            _worldTree.Set(new Cad.ExportedWorld.ExportedModelInstance
            {
                Id = Cad.ExportedWorld.ExportId.SpecialRootInstance,
                IsLayerVisible = true,
                IsVisible = true,
                Transformation = Geometry.SollavexSpace.WorldTransformation,
                FrontMaterial = Cad.ExportedWorld.ExportId.Empty,
                BackMaterial = Cad.ExportedWorld.ExportId.Empty,
                Definition = new Cad.ExportedWorld.ExportedModelDefinition
                {
                    Id = Cad.ExportedWorld.ExportId.SpecialRootDefinition
                }
            });
        }

        public void OnRenderQueueOpened()
        {
            _currentExportContext = _exportContextFactory();
        }

        public void OnTransactionStarted(EventMetadata metadata)
        {
            lock (_exportLock)
            {
                _transactionRunning = true;
                // When the current context refuses to start, a fresh one from the factory replaces
                // it and is started once; the result of that second attempt is not checked.
                if (!_currentExportContext.TryStartTransaction(metadata))
                {
                    _currentExportContext = _exportContextFactory();
                    _currentExportContext.TryStartTransaction(metadata);
                }
            }
        }

        public void OnTransactionProgress(EventMetadata metadata)
        {
            lock (_exportLock)
            {
                // Progress that arrives without a preceding start is dropped.
                if (!_transactionRunning)
                {
                    return;
                }

                _currentExportContext.TryProgressTransaction(metadata);
            }
        }

        public void OnTransactionCommitted(EventMetadata metadata, RenderQueueTransaction transaction)
        {
            lock (_exportLock)
            {
                _transactionRunning = false;

                // The previous snapshot is kept so the context receives both sides of the change.
                var oldExportedData = ExportedData;
                try
                {
                    // The three updates run before the assignment, so each still reads the
                    // previous ExportedData when it reuses an unchanged part.
                    ExportedData = new ExportedData(
                        UpdateCamera(transaction),
                        UpdateSunPosition(transaction),
                        UpdateWorld(transaction));
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // Runs even when an update throws; ExportedData is then still the old value,
                    // so the context receives old data on both sides and the exception propagates.
                    _currentExportContext.TryCommitTransaction(metadata, oldExportedData, ExportedData);
                }
            }
        }

        public void OnTransactionAborted(EventMetadata metadata)
        {
            lock (_exportLock)
            {
                _transactionRunning = false;

                _logger.LogInformation("Transaction aborted.");
                // Passing the same data as old and new closes the context's transaction without
                // reporting any change.
                _currentExportContext.TryCommitTransaction(metadata, ExportedData, ExportedData);
            }
        }

        public void OnRenderQueueClosed()
        {
        }

        private Cad.Views.Camera UpdateCamera(RenderQueueTransaction renderQueueTransaction)
        {
            // A transaction without a camera keeps the previously parsed camera.
            if (renderQueueTransaction.Camera is not { } newCamera)
            {
                return ExportedData.Camera;
            }

            if (_activeCamera != null && _activeCamera.Value.ApproximatelyEqual(newCamera))
            {
                return ExportedData.Camera;
            }

            // Only a camera that differs beyond ApproximatelyEqual is stored and parsed again.
            _activeCamera = newCamera;
            return _cameraParser.ParseCamera(_activeCamera.Value);
        }

        private SunPosition UpdateSunPosition(RenderQueueTransaction renderQueueTransaction)
        {
            // remove heliodons no longer alive
            foreach (var renderQueueHeliodon in renderQueueTransaction.HeliodonsRemoved)
            {
                _heliodons.Remove(renderQueueHeliodon.Id);
            }

            // An added entry with a null heliodon is treated as removing that id.
            foreach (var (id, heliodon) in renderQueueTransaction.HeliodonsAdded)
            {
                if (heliodon == null)
                {
                    _heliodons.Remove(id);
                    continue;
                }

                // check if existing heliodon exists for search id
                // if it does, remove it from heliodon list
                // internal index is used as identifier since the coords can change too
                foreach (var key in _heliodons.Where(kvp => kvp.Value.InternalIndex == heliodon.InternalIndex).Select(kvp => kvp.Key).ToList())
                {
                    _heliodons.Remove(key);
                }

                // now add the right one
                _heliodons[id] = heliodon;
            }

            // The first active heliodon by name wins; with active heliodons named "B" and "A", "A"
            // is chosen.
            var foundHeliodon = _heliodons.Values.OrderBy(v => v.Name).FirstOrDefault(h => h.Active);
            // If the chosen heliodon matches the current one, the previous sun position object is
            // returned unchanged.
            if (SollavexHeliodonEqualityComparer.Comparer.Equals(foundHeliodon, _activeHeliodon))
            {
                return ExportedData.SunPosition;
            }

            _activeHeliodon = foundHeliodon;

            if (_activeHeliodon == null)
            {
                // With no active heliodon the exported sun position becomes null.
                return null;
            }

            return new PlaceAndTimeSunPosition
            {
                GeoLocation = new Cad.GeoLocation
                {
                    Latitude = _activeHeliodon.Latitude,
                    Longitude = _activeHeliodon.Longitude,
                    NorthAngle = _activeHeliodon.NorthAngle
                },
                LocalTime = _activeHeliodon.LocalTime
            };
        }

        private Cad.ExportedWorld.ExportedWorld UpdateWorld(RenderQueueTransaction renderQueueTransaction)
        {
            // A delta with no changes reuses the previous world, but only once a world has been
            // built.
            if (!renderQueueTransaction.WorldTreeDelta.HasChanges() && ExportedData.ExportedWorld != null)
            {
                return ExportedData.ExportedWorld;
            }

            foreach (var id in renderQueueTransaction.WorldTreeDelta.MaterialsRemoved)
            {
                _materialCollection.Remove(id);
            }

            // Materials that are re-added and already present are removed first, because the
            // collection's Add does not accept an id it already holds.
            foreach (var added in renderQueueTransaction.WorldTreeDelta.MaterialsAdded.Where(added => _materialCollection.Contains(added.Id)))
            {
                _materialCollection.Remove(added.Id);
            }

            foreach (var added in renderQueueTransaction.WorldTreeDelta.MaterialsAdded)
            {
                _materialCollection.Add(added);
            }

            // The tree delta is applied after the materials are updated, and the returned world
            // pairs the tree root with a new materials snapshot.
            _worldTree.Apply(renderQueueTransaction.WorldTreeDelta);
            return new Cad.ExportedWorld.ExportedWorld
            {
                Geometry = _worldTree.RootInstance,
                Materials = _materialCollection.CreateSnapshot()
            };
        }

        public void ChangeLayerVisibility(LayerVisibilityChanged[] changedLayers)
        {
            lock (_exportLock)
            {
                // Nothing is rebuilt or reported when the tree says no layer visibility changed.
                if (_worldTree.ApplyLayerVisibility(changedLayers))
                {
                    var oldExportedData = ExportedData;
                    // Only the world is replaced; camera and sun position carry over from the
                    // current data.
                    ExportedData = ExportedData with
                    {
                        ExportedWorld = new()
                        {
                            Geometry = _worldTree.RootInstance,
                            Materials = _materialCollection.CreateSnapshot()
                        }
                    };

                    SimulateTransaction(oldExportedData);
                }
            }
        }

        public void RenameAndReplaceMaterials(MaterialsChangedEventArgs materialChanges)
        {
            lock (_exportLock)
            {
                // Any legacy material replacement always forces a new snapshot and a transaction.
                bool overwriteTransaction = materialChanges.LegacyChangedMaterials.Any();
                foreach (var (materialName, nativeMaterial) in materialChanges.LegacyChangedMaterials)
                {
                    var material = MaterialConverter.ConvertNativeMaterialToCadMaterial(nativeMaterial, false);
                    _materialCollection.Replace(materialName, material);
                }

                foreach (var (oldName, newName) in materialChanges.RenamedMaterials)
                {
                    // A rename forces an update only when the collection reports a possible
                    // keyword change for it.
                    overwriteTransaction |= _materialCollection.Rename(oldName, newName);
                }

                if (overwriteTransaction)
                {
                    var oldExportedData = ExportedData;
                    ExportedData = ExportedData with
                    {
                        ExportedWorld = new()
                        {
                            Geometry = _worldTree.RootInstance,
                            Materials = _materialCollection.CreateSnapshot()
                        }
                    };

                    SimulateTransaction(oldExportedData);
                }
            }
        }

        private void SimulateTransaction(ExportedData oldExportedData)
        {
            // During a real transaction only progress is signalled, and the pending commit or
            // abort closes it; the caller already holds _exportLock.
            if (_transactionRunning)
            {
                _currentExportContext.TryProgressTransaction(new EventMetadata());
            }
            else
            {
                // Outside a transaction a full start, progress and commit cycle is run with empty
                // metadata, with the same fresh-context retry as OnTransactionStarted.
                if (!_currentExportContext.TryStartTransaction(new EventMetadata()))
                {
                    _currentExportContext = _exportContextFactory();
                    _currentExportContext.TryStartTransaction(new EventMetadata());
                }

                _currentExportContext.TryProgressTransaction(new EventMetadata());
                _currentExportContext.TryCommitTransaction(new EventMetadata(), oldExportedData, ExportedData);
            }
        }

        /// <summary>
        /// Updates the material and the exported data and returns the new data, without notifying
        /// the export context.
        /// </summary>
        public ExportedData ReplaceMaterial(string materialName, Cad.Materials.Material material)
        {
            lock (_exportLock)
            {
                _materialCollection.Replace(materialName, material);
                ExportedData = ExportedData with
                {
                    ExportedWorld = new()
                    {
                        Geometry = _worldTree.RootInstance,
                        Materials = _materialCollection.CreateSnapshot()
                    }
                };
                return ExportedData;
            }
        }
    }
}
