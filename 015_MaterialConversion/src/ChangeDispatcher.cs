/*
 * Turns each viewport controller callback into a change record and forwards that record to a
 * buffer channel and then a request handler, but only when its request is recognised. Every public
 * method builds exactly one record from its arguments, with the callback metadata first, and hands
 * it to DispatchSafeEvent, the single place that decides whether the record goes anywhere. The
 * three collaborators are injected once and held read-only, and the class keeps no other state.
 */
using System.Threading.Tasks;
using Eltador.Sollavex.Plugin.Models;
using GlmSharp;

namespace MaterialConversion
{
    public sealed class ChangeDispatcher : IViewportController
    {
        /// <summary>
        /// Receives each accepted record first, before the request handler sees it.
        /// </summary>
        private readonly IBufferChannel m_listener;
        /// <summary>
        /// Decides, by request id, whether a record is dispatched at all.
        /// </summary>
        private readonly IRefreshGate m_context;
        /// <summary>
        /// Handles each accepted record after the buffer channel has received it.
        /// </summary>
        private readonly IRequestHandler m_helper;

        /// <summary>
        /// Stores the collaborators as given with no null checks, so a null argument fails only
        /// when a dispatch reaches a call on it.
        /// </summary>
        public ChangeDispatcher(IBufferChannel listener, IRefreshGate context, IRequestHandler helper)
        {
            m_listener = listener;
            m_context = context;
            m_helper = helper;
        }

        /// <summary>
        /// Reads the request id from the record's metadata and asks the refresh gate about it; when
        /// FindSyncClient returns false the record is dropped with no error and no return value, so
        /// callers cannot tell whether it was delivered.
        /// </summary>
        private void DispatchSafeEvent(ChangeRecord listenerEvent)
        {
            var wrapper = listenerEvent.Metadata;
            if (m_context.FindSyncClient(wrapper.RequestId))
            {
                // Push runs before Handle, so the channel already holds the record when the
                // handler runs; if Push throws, Handle is never called.
                m_listener.Push(listenerEvent);
                m_helper.Handle(listenerEvent);
            }
        }

        public void SetMode(CallbackMetadata metadata, ProjectionKind mode)
        {
            DispatchSafeEvent(new GlobalChangeRecord(metadata));
        }

        public void RemoveItem(CallbackMetadata metadata)
        {
            DispatchSafeEvent(new DeferredChangeRecord(metadata));
        }

        public void SelectItem(CallbackMetadata metadata, VgsId id)
        {
            DispatchSafeEvent(new FixtureRecord(metadata, id));
        }

        public void DeselectItem(CallbackMetadata metadata, VgsId id)
        {
            DispatchSafeEvent(new ElementRecord(metadata, id));
        }

        public void SetItemTransform(CallbackMetadata metadata, VgsId id, Location location)
        {
            DispatchSafeEvent(new HeliodonRecord(metadata, id, location));
        }

        public void ResetItemTransform(CallbackMetadata metadata, VgsId id)
        {
            DispatchSafeEvent(new LayerRecord(metadata, id));
        }

        public void SetItemStyle(CallbackMetadata metadata, VgsId id, AssetObject asset)
        {
            DispatchSafeEvent(new SymbolInstanceRecord(metadata, id, asset));
        }

        public void ApplyItemStyle(CallbackMetadata metadata, VgsId id, AssetObject asset)
        {
            DispatchSafeEvent(new SymbolRecord(metadata, id, asset));
        }

        public void ClearItemStyle(CallbackMetadata metadata, VgsId id)
        {
            DispatchSafeEvent(new MaterialRecord(metadata, id));
        }

        public void SetItemOwner(CallbackMetadata metadata, VgsId id)
        {
            DispatchSafeEvent(new ViewRecord(metadata, id));
        }

        /// <summary>
        /// SetItemProperty, SetItemFlag, SetItemSource, SetItemShape and SetItemLayer all build a
        /// LightChange and differ only in the light type they accept.
        /// </summary>
        public void SetItemProperty(CallbackMetadata metadata, VgsId id, SpotLight light)
        {
            DispatchSafeEvent(new LightChange(metadata, id, light));
        }

        public void SetItemFlag(CallbackMetadata metadata, VgsId id, PointLight light)
        {
            DispatchSafeEvent(new LightChange(metadata, id, light));
        }

        public void SetItemSource(CallbackMetadata metadata, VgsId id, DirectionalLight light)
        {
            DispatchSafeEvent(new LightChange(metadata, id, light));
        }

        public void SetItemShape(CallbackMetadata metadata, VgsId id, MeshLight light)
        {
            DispatchSafeEvent(new LightChange(metadata, id, light));
        }

        public void SetItemLayer(CallbackMetadata metadata, VgsId id, IesLight light)
        {
            DispatchSafeEvent(new LightChange(metadata, id, light));
        }

        public void RemoveItemLayer(CallbackMetadata metadata, VgsId id)
        {
            DispatchSafeEvent(new PlaceholderChange(metadata, id));
        }

        /// <summary>
        /// The material task is passed on without being awaited, so this method returns at once and
        /// the record carries the task whether or not it has completed.
        /// </summary>
        public void SetItemText(CallbackMetadata metadata, VgsId id, string text, Task<Material> material)
        {
            DispatchSafeEvent(new MaterialFetch(metadata, id, text, material));
        }

        /// <summary>
        /// The ten arguments go to SurfaceMaterial2 in the order they arrive; the four maps share
        /// one type and the three amounts are doubles, so a reordering on either side would still
        /// compile and silently mis-assign values.
        /// </summary>
        public void SetItemMatrix(CallbackMetadata metadata, VgsId id, dvec4 tint, Bitmap2 firstMap, Bitmap2 secondMap,
                                  Bitmap2 thirdMap, double firstAmount, Bitmap2 fourthMap, double secondAmount,
                                  double thirdAmount)
        {
            DispatchSafeEvent(new SurfaceMaterial2(metadata, id, tint, firstMap, secondMap, thirdMap, firstAmount,
                                                   fourthMap, secondAmount, thirdAmount));
        }

        public void ClearItemText(CallbackMetadata metadata, VgsId id)
        {
            DispatchSafeEvent(new ObjectRemoved(metadata, id));
        }

        public void LinkItems(CallbackMetadata metadata, VgsId parentId, VgsId childId)
        {
            DispatchSafeEvent(new TessellationChange(metadata, parentId, childId));
        }

        public void LinkItemGroup(CallbackMetadata metadata, VgsId parentId, VgsId[] childIds)
        {
            // The whole child array becomes one record rather than one record per child.
            DispatchSafeEvent(new MaterialListChange(metadata, parentId, childIds));
        }

        public void LinkItemTransform(CallbackMetadata metadata, VgsId parentId, dmat4 transform)
        {
            DispatchSafeEvent(new TransformChange(metadata, parentId, transform));
        }

        public void UnlinkItems(CallbackMetadata metadata, VgsId parentId)
        {
            DispatchSafeEvent(new ObjectAdded(metadata, parentId));
        }

        public void UnlinkItem(CallbackMetadata metadata, VgsId childId)
        {
            DispatchSafeEvent(new ComponentAdded(metadata, childId));
        }

        public void SetItemMaterials(CallbackMetadata metadata, VgsId childId, MeshPart[] parts)
        {
            DispatchSafeEvent(new SubpartsChange(metadata, childId, parts));
        }

        public void ClearItemMaterials(CallbackMetadata metadata, VgsId childId)
        {
            DispatchSafeEvent(new SubpartRemoved(metadata, childId));
        }
    }
}
