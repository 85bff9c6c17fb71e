/*
 * Accepts every document listener call and does nothing with it, so no clipping plane state is
 * kept or sent.
 */
using Rhino;
using Rhino.DocObjects;
using System;

namespace ClippingPlanes
{
    public class NullClippingPlaneHandler : IRhinoDocumentListener
    {
        public void OnObjectDeleted(Guid objectId, RhinoDoc doc) { }
        public void OnDocumentOpened(RhinoDoc doc) { }
        public void ActivatePlane(ClippingPlaneObject objectFromId) { }
        public void RefreshActivePlane(RhinoDoc doc) { }
    }
}
