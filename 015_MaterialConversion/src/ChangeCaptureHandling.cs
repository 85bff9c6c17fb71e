/*
 * Defines immutable change records and the SceneUpdater that consumes them. Each record passes
 * callback metadata and an id to its base, plus a payload where it has one. On each timer tick,
 * SceneUpdater pulls buffered changes and trims them. If any GlobalChangeRecord is present, it
 * first rebuilds the mesh root and resets the session. It then forwards the batch to the list
 * observer, derives material changes and applies them. A pending ExportAsync call is completed
 * with the result; if none is pending, the result goes to the live viewport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Sollavex.Plugin.Models;
using GlmSharp;
using Unity;

namespace MaterialConversion
{
    /// <summary>
    /// Record for a change that carries a light payload, held as given and exposed read-only.
    /// </summary>
    public sealed class LightChange
        : ChangeRecord
    {
        private readonly LightBase _light;

        public LightChange(
            CallbackMetadata metadata,
            VgsId id,
            LightBase light)
            : base(metadata, id)
        {
            _light = light;
        }

        public LightBase Light { get { return _light; } }
    }

    public sealed class PlaceholderChange
        : ChangeRecord
    {
        public PlaceholderChange(
            CallbackMetadata metadata,
            VgsId id)
            : base(metadata, id)
        {
            // Empty
        }
    }

    public sealed class MaterialFetch
        : ChangeRecord
    {
        private readonly string _name;
        /// <summary>
        /// The record holds the fetch task itself, not its result, so the material may still be
        /// loading when the record is read.
        /// </summary>
        private readonly Task<Material> _fetchMaterial;

        public MaterialFetch(
            CallbackMetadata metadata,
            VgsId id,
            string name,
            Task<Material> fetchMaterial)
            : base(metadata, id)
        {
            _name = name;
            _fetchMaterial = fetchMaterial;
        }

        public string Name { get { return _name; } }
        public Task<Material> FetchMaterial { get { return _fetchMaterial; } }
    }

    /// <summary>
    /// Record carrying a full surface material: a colour vector, four bitmaps, and scalars for bump
    /// and reflection strength and roughness.
    /// </summary>
    public sealed class SurfaceMaterial2
        : ChangeRecord
    {
        private readonly dvec4 _color;

        private readonly Bitmap2 _diffuse;

        private readonly Bitmap2 _mask;

        private readonly Bitmap2 _bump;

        /// <summary>
        /// Scale applied with _bump; it is stored as passed, with no range check here.
        /// </summary>
        private readonly double _bumpAmplitude;

        private readonly Bitmap2 _reflection;

        /// <summary>
        /// Amplitude and roughness belong with _reflection and, like every field here, are fixed at
        /// construction.
        /// </summary>
        private readonly double _reflectionAmplitude;

        private readonly double _reflectionRoughness;

        public SurfaceMaterial2(
            CallbackMetadata metadata,
            VgsId id,
            dvec4 color,
            Bitmap2 diffuse,
            Bitmap2 mask,
            Bitmap2 bump,
            double bumpAmplitude,
            Bitmap2 reflection,
            double reflectionAmplitude,
            double reflectionRoughness)
            : base(metadata, id)
        {
            _color = color;

            _diffuse = diffuse;

            _mask = mask;

            _bump = bump;

            _bumpAmplitude = bumpAmplitude;

            _reflection = reflection;

            _reflectionAmplitude = reflectionAmplitude;
            _reflectionRoughness = reflectionRoughness;
        }

        public dvec4 Color { get { return _color; } }

        public Bitmap2 Diffuse { get { return _diffuse; } }

        public Bitmap2 Mask { get { return _mask; } }

        public Bitmap2 Bump { get { return _bump; } }
        public double BumpAmplitude { get { return _bumpAmplitude; } }

        public Bitmap2 Reflection { get { return _reflection; } }
        public double ReflectionAmplitude { get { return _reflectionAmplitude; } }
        public double ReflectionRoughness { get { return _reflectionRoughness; } }
    }

    public sealed class ObjectRemoved
        : ChangeRecord
    {
        public ObjectRemoved(
            CallbackMetadata metadata,
            VgsId id)
            : base(metadata, id)
        {
            // Empty
        }
    }

    public sealed class TessellationChange
        : ChangeRecord
    {
        /// <summary>
        /// Id of the tessellation this change points to, separate from the record's own id passed
        /// to the base.
        /// </summary>
        private readonly VgsId _tessellationId;

        public TessellationChange(
            CallbackMetadata metadata,
            VgsId id,
            VgsId tessellationId)
            : base(metadata, id)
        {
            _tessellationId = tessellationId;
        }

        public VgsId TessellationId { get { return _tessellationId; } }
    }

    public sealed class MaterialListChange
        : ChangeRecord
    {
        private readonly VgsId[] _materialIds;

        public MaterialListChange(
            CallbackMetadata metadata,
            VgsId id,
            VgsId[] materialIds)
            : base(metadata, id)
        {
            // The array reference is stored as passed, so later changes to the caller's array show
            // through MaterialIds.
            _materialIds = materialIds;
        }

        public VgsId[] MaterialIds { get { return _materialIds; } }
    }

    public sealed class TransformChange
        : ChangeRecord
    {
        private readonly dmat4 _transform;

        public TransformChange(
            CallbackMetadata metadata,
            VgsId id,
            dmat4 transform)
            : base(metadata, id)
        {
            _transform = transform;
        }

        public dmat4 Transform { get { return _transform; } }
    }

    public sealed class ObjectAdded
        : ChangeRecord
    {
        public ObjectAdded(
            CallbackMetadata metadata,
            VgsId id)
            : base(metadata, id)
        {
            // Empty
        }
    }

    public sealed class ComponentAdded
        : ChangeRecord
    {
        public ComponentAdded(
            CallbackMetadata metadata,
            VgsId id)
            : base(metadata, id)
        {
            // Empty
        }
    }

    public sealed class SubpartsChange
        : ChangeRecord
    {
        private readonly MeshPart[] _subparts;

        public SubpartsChange(
            CallbackMetadata metadata,
            VgsId id,
            MeshPart[] subparts)
            : base(metadata, id)
        {
            // As with MaterialIds, the caller's array is kept by reference rather than copied.
            _subparts = subparts;
        }

        public MeshPart[] Subparts { get { return _subparts; } }
    }

    public sealed class SubpartRemoved
        : ChangeRecord
    {
        public SubpartRemoved(
            CallbackMetadata metadata,
            VgsId id)
            : base(metadata, id)
        {
            // Empty
        }
    }

    /// <summary>
    /// Timer-driven consumer that turns buffered change batches into mesh and material updates. It
    /// also serves as an async exporter of the current render result.
    /// </summary>
    public sealed class SceneUpdater
        : DisposableBase,
            IAsyncExporter
    {
        private readonly IListObserver _listObserver;

        private readonly IElementResolver _elementResolver;

        private readonly Logger _logger;

        private readonly IPluginSession _session;

        private readonly IObservableValue _context;

        private readonly IBufferChannel _bufferChannel;

        private readonly ITimerSource _timer;

        private readonly IMeshProvider _meshProvider;

        /// <summary>
        /// Lock held for the whole of ProcessChanges so ticks arriving on other threads never
        /// overlap a pass.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Set by ExportAsync and taken-and-cleared by TryCompletePendingExport, so each source is
        /// completed at most once.
        /// </summary>
        private TaskCompletionSource<RenderResult> _pendingExport;

        /// <summary>
        /// The timer is resolved by the Unity dependency name "TransactionTimer"; the handler
        /// subscribed here is removed in Dispose.
        /// </summary>
        public SceneUpdater(
            IObservableValue context,
            IBufferChannel bufferChannel,
            [Dependency("TransactionTimer")] ITimerSource timer,
            IMeshProvider meshProvider,
            IPluginSession session,
            IElementResolver elementResolver,
            IListObserver listObserver,
            Logger logger)
        {
            _context = context;

            _bufferChannel = bufferChannel;

            _timer = timer;

            _meshProvider = meshProvider;

            _session = session;

            _elementResolver = elementResolver;

            _listObserver = listObserver;

            _logger = logger;

            _timer.Elapsed +=
                OnTimerElapsed;
        }

        private void OnTimerElapsed(
            object sender,
            RefreshEventArgs e)
        {
            // Avoid re-entrant calls into parallel thread
            if (!System.Threading.Monitor.TryEnter(_syncRoot))
            {
                // If another thread holds the lock, this tick returns at once instead of blocking,
                // and Restart is set on the event args.
                e.Restart = true;

                return;
            }

            try
            {
                ProcessChanges();
            }
            finally
            {
                System.Threading.Monitor.Exit(_syncRoot);
            }
        }

        /// <summary>
        /// The returned task is finished by the next processing pass. Every non-throwing branch of
        /// ProcessChanges calls TryCompletePendingExport, even when there are no changes or no
        /// root.
        /// </summary>
        public Task<RenderResult> ExportAsync()
        {
            var pendingExport = new TaskCompletionSource<RenderResult>();

            _pendingExport = pendingExport;

            return pendingExport.Task;
        }

        private void ProcessChanges()
        {
            ChangeSnapshot snapshot = _bufferChannel.Pull();

            if (snapshot.Changes.Count <= 0)
            {
                TryCompletePendingExport();

                return;
            }

            // Every later step, including the geometry check and forwarding, sees only this
            // trimmed list.
            var changes = SceneExtractor.TrimTrailingBoundary(
                snapshot.Changes);

            // This must run before ForwardChanges. That way the observer is flushed and the root
            // recreated before it receives this batch, rather than after.
            ResetOnGeometryChange(changes);

            ForwardChanges(changes);

            // With no root instance there is nothing to apply materials to. A pending export is
            // still completed, with a null Geometry.
            if (_meshProvider.RootInstance == null)
            {
                TryCompletePendingExport();

                return;
            }

            var materialChanges = SceneExtractor.BuildSnapshot(changes);

            if (!materialChanges.HasChanges())
            {
                TryCompletePendingExport();

                return;
            }

            // Session selection and initialization are updated before the mesh provider applies
            // the same change set.
            UpdateMaterials(materialChanges);

            _meshProvider.Apply(materialChanges);

            // When an export was pending, the result goes only to that export and the viewport is
            // not updated on this pass.
            if (!TryCompletePendingExport())
            {
                if (null == _context.Value.LiveViewport)
                {
                    // A missing viewport is reported through the logger and the pass ends without
                    // an update.
                    ExceptionReporter.Report(
                        _logger,
                        EmbeddedStrings.ReadString(1312));

                    return;
                }

                _context.Value.LiveViewport.Update(
                    new RenderResult
                    {
                        Geometry = _meshProvider.RootInstance,

                        Materials = new MaterialMap(
                            _session.GetState())
                    });
            }
        }

        private bool TryCompletePendingExport()
        {
            // The atomic swap reads and clears the field in one step, so a concurrent ExportAsync
            // either gets completed now or is kept for the next pass.
            var pendingExport = System.Threading.Interlocked.Exchange(ref _pendingExport, null);

            if (pendingExport != null)
            {
                // SetResult may be called only once per completion source, which is why the field
                // is cleared before it.
                pendingExport.SetResult(new RenderResult
                {
                    Geometry = _meshProvider.RootInstance,

                    Materials = new MaterialMap(
                        _session.GetState())
                });

                // True tells ProcessChanges that the result was consumed by an export.
                return true;
            }

            return false;
        }

        private void ForwardChanges(IReadOnlyList<ChangeRecord> changes)
        {
            _listObserver.ProcessItems(
                changes);
        }

        /// <summary>
        /// Rebuilds state when the batch holds global changes. It creates a fresh root item, resets
        /// the session, then flushes the list observer.
        /// </summary>
        private void ResetOnGeometryChange(IReadOnlyList<ChangeRecord> changes)
        {
            // Without changes to geometry, no other changes matter
            if (!HasGeometryChanges(changes))
            {
                return;
            }

            _meshProvider.SetRoot(_elementResolver.CreateItem());

            _session.Reset();

            _listObserver.Flush();
        }

        private static bool HasGeometryChanges(IReadOnlyList<ChangeRecord> changes)
        {
            // Any single GlobalChangeRecord in the batch is enough, whatever its position.
            return changes.OfType<GlobalChangeRecord>().Any();
        }

        /// <summary>
        /// Runs three passes in order. First it selects each removed id. Then it selects again each
        /// added material whose id is already selected. Finally it initializes every added
        /// material.
        /// </summary>
        private void UpdateMaterials(
            SceneChangeSet changeSet)
        {
            foreach (var materialRemoved in changeSet.MaterialsRemoved)
            {
                _session.SelectItem(materialRemoved);
            }

            // The filter runs against session state before any Initialize call in the last loop.
            foreach (var materialRemoved in changeSet
                .MaterialsAdded.Where(material =>
                    _session.IsSelected(material.Id)))
            {
                _session.SelectItem(materialRemoved.Id);
            }

            foreach (var materialAdded in changeSet.MaterialsAdded)
            {
                _session.Initialize(materialAdded);
            }
        }

        #region Dispose

        /// <summary>
        /// The base disposes first. The timer handler is unsubscribed only on the explicit-dispose
        /// path, not when called from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposing)
            {
                return;
            }

            _timer.Elapsed -=
                OnTimerElapsed;
        }

        #endregion
    }
}
