/*
 * Callbacks through which document and clipping-plane changes reach a listener; ContainerModule
 * picks the implementation by Rhino version.
 */
using Rhino;
using Rhino.DocObjects;

namespace ClippingPlanes
{
    #region Interface

    public interface IRhinoDocumentListener
    {
        void OnDocumentOpened(RhinoDoc doc);
        void ActivatePlane(ClippingPlaneObject clippingPlane);
        void OnObjectDeleted(System.Guid objectId, RhinoDoc doc);
        void RefreshActivePlane(RhinoDoc doc);
    }

    #endregion
}
