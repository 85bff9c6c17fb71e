/*
 * Keeps one clipping plane from the Rhino document active and pushes its plane equation to a
 * ClippingPlaneSink, sending null whenever no plane applies. When a document opens, the state is
 * reset, every clip plane id is recorded in document order and the last one is activated. When the
 * active plane is deleted, the code falls back to the newest remaining plane that is attached to a
 * viewport. All handlers share _clipPlaneIds and _clipPlaneId, and RefreshActivePlane re-sends or
 * clears the active plane's equation.
 */
using Rhino;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClippingPlanes
{
    public class ClippingPlaneSync : IRhinoDocumentListener
    {
        private readonly ClippingPlaneSink _clipPlaneWrapper;
        /// <summary>
        /// Id of the plane whose equation was last sent; null when none is active.
        /// </summary>
        private Guid? _clipPlaneId;
        /// <summary>
        /// Known clip plane ids, oldest first; the deletion fallback walks this list backwards.
        /// </summary>
        private readonly List<Guid> _clipPlaneIds = new List<Guid>();

        public ClippingPlaneSync(ClippingPlaneSink clipPlaneWrapper)
        {
            _clipPlaneWrapper = clipPlaneWrapper;
        }

        public void OnDocumentOpened(RhinoDoc doc)
        {
            // Clears the active id, the known ids and the sink before repopulating, so planes from
            // an earlier document are dropped.
            FetchClipPlane();

            var objects = doc.Objects;
            var result = objects.Where(o => (ObjectType)o.ObjectType == ObjectType.ClipPlane).ToList();
            if (result.Any())
            {
                _clipPlaneIds.AddRange(result.Select(x => x.Id));
                // The last plane in document order is made active, but it only reaches the sink if
                // it is attached to a viewport.
                ActivatePlane(result.Last() as ClippingPlaneObject);
            }
        }

        public void ActivatePlane(ClippingPlaneObject objectFromId)
        {
            if (!_clipPlaneIds.Contains(objectFromId.Id))
            {
                _clipPlaneIds.Add(objectFromId.Id);
            }

            // A plane attached to no viewport is recorded but not activated; if it was the active
            // one, the sink is cleared.
            if (IsObjectVisibleInCurrentViewport(objectFromId))
            {
                FetchClipPlane(objectFromId);
                _clipPlaneId = objectFromId.Id;
            }
            else if (_clipPlaneId == objectFromId.Id)
            {
                ResetClipPlaneId();
            }
        }

        void FetchClipPlane(ClippingPlaneObject objectFromId)
        {
            // Factor from model units to metres, e.g. 0.001 for millimetres.
            var unitScale = (float)RhinoMath.UnitScale(objectFromId.Document.ModelUnitSystem, UnitSystem.Meters);
            var plane = objectFromId.ClippingPlaneGeometry.Plane;
            var pOrigin = plane.Origin.ToVec3();
            var pNormal = -plane.Normal.ToVec3();

            // The offset uses the negated, untransformed normal and is scaled to metres. Example:
            // origin (0,0,2000) mm and normal (0,0,1) give pNormal (0,0,-1) and pD = -2000 * 0.001
            // = -2.
            var pD = GlmSharp.vec3.Dot(pOrigin, pNormal) * unitScale;
            // w = 0 makes the world transformation treat the normal as a direction, so translation
            // is ignored.
            pNormal = (SceneTransform.WorldTransformation * new GlmSharp.vec4(pNormal, 0)).xyz;

            var planeInRightCoordSystem = new GlmSharp.vec4(pNormal.x, pNormal.y, pNormal.z, pD);
            _clipPlaneWrapper.UpdateClipPlane(planeInRightCoordSystem);
        }

        public void OnObjectDeleted(Guid objectId, RhinoDoc doc)
        {
            _clipPlaneIds.Remove(objectId);

            if (_clipPlaneId.HasValue && objectId == _clipPlaneId.Value)
            {
                ResetClipPlaneId();
                // Reversing a copy keeps _clipPlaneIds in its original order; ActivatePlane adds
                // no duplicate because each id is already listed.
                var reversedClipPlaneIds = _clipPlaneIds.ToList();
                reversedClipPlaneIds.Reverse();
                foreach (var currentObjectId in reversedClipPlaneIds)
                {
                    if (TryGetObjectFromId(currentObjectId, doc, out var obj) && IsObjectVisibleInCurrentViewport(obj))
                    {
                        ActivatePlane(obj);
                        return;
                    }
                }
            }
        }

        public void RefreshActivePlane(RhinoDoc doc)
        {
            if (_clipPlaneId.HasValue)
            {
                // Clears only the sink, so _clipPlaneId still points at the missing or detached
                // plane.
                if (!TryGetObjectFromId(_clipPlaneId.Value, doc, out ClippingPlaneObject clipPlane) || !IsObjectVisibleInCurrentViewport(clipPlane))
                {
                    ResetClipPlane();
                }
                else if (doc.Layers[clipPlane.Attributes.LayerIndex].IsVisible)
                {
                    FetchClipPlane(clipPlane);
                }
            }
        }

        bool TryGetObjectFromId(Guid objectId, RhinoDoc doc, out ClippingPlaneObject objectFromId)
        {
            // Linear scan of all document objects; an id that belongs to a non-clip-plane object
            // counts as missing.
            var result = doc.Objects.FirstOrDefault(x => (ObjectType)x.ObjectType == ObjectType.ClipPlane && x.Id == objectId) as ClippingPlaneObject;
            if (result != null)
            {
                objectFromId = result;
                return true;
            }

            objectFromId = null;
            return false;
        }

        bool IsObjectVisibleInCurrentViewport(ClippingPlaneObject objectFromId)
        {
            // True when the plane is attached to at least one viewport; which viewport it is
            // attached to is not checked.
            return objectFromId.ClippingPlaneGeometry.ViewportIds().Any();
        }

        /// <summary>
        /// This overload only resets the active id, the sink and the known ids.
        /// </summary>
        void FetchClipPlane()
        {
            ResetClipPlaneId();
            _clipPlaneIds.Clear();
        }

        void ResetClipPlaneId()
        {
            _clipPlaneId = null;
            ResetClipPlane();
        }

        private void ResetClipPlane()
        {
            _clipPlaneWrapper.UpdateClipPlane(null);
        }
    }
}
