/*
 * Implements a Revit export context that records only camera settings. When CustomExporter walks a
 * view, OnViewBegin copies the view's camera parameters into an ExportedCameraInfo. It then
 * returns Skip, so the view's contents are not traversed, and CameraInfo holds the result for the
 * caller.
 */
using System;
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.Views
{
    public class CameraExportContext : IExportContext
    {
        /// <summary>
        /// Stays null until OnViewBegin runs, and holds the camera of the most recently begun view.
        /// </summary>
        public ExportedCameraInfo CameraInfo { get; private set; }

        /// <summary>
        /// Returning true lets the export proceed; IsCanceled returns false, so the export is never
        /// asked to stop early.
        /// </summary>
        public bool Start()
        {
            return true;
        }

        public void Finish()
        {
        }

        public bool IsCanceled()
        {
            return false;
        }

        /// <summary>
        /// Copies each camera field unchanged. IsPerspective is read through RevitMultiVersion
        /// rather than directly from cameraInfo.
        /// </summary>
        public RenderNodeAction OnViewBegin(ViewNode node)
        {
            var cameraInfo = node.GetCameraInfo();

            CameraInfo = new ExportedCameraInfo
            {
                ViewId = node.ViewId,
                UpOffset = cameraInfo.UpOffset,
                RightOffset = cameraInfo.RightOffset,
                TargetDistance = cameraInfo.TargetDistance,
                NearDistance = cameraInfo.NearDistance,
                FarDistance = cameraInfo.FarDistance,
                HorizontalExtent = cameraInfo.HorizontalExtent,
                VerticalExtent = cameraInfo.VerticalExtent,
                IsPerspective = RevitMultiVersion.IsPerspective(cameraInfo)
            };

            // Skip tells the exporter not to descend into the view's elements.
            return RenderNodeAction.Skip;
        }

        public void OnViewEnd(ElementId elementId)
        {
        }

        public RenderNodeAction OnElementBegin(ElementId elementId)
        {
            // Skip likewise tells the exporter not to process this element's contents.
            return RenderNodeAction.Skip;
        }

        public void OnElementEnd(ElementId elementId)
        {
            // This and every callback below throw NotSupportedException. An export that reaches
            // element ends, instances, links, faces, RPC content, lights, materials or meshes
            // therefore fails with that exception rather than collecting geometry.
            throw new NotSupportedException();
        }

        public RenderNodeAction OnInstanceBegin(InstanceNode node)
        {
            throw new NotSupportedException();
        }

        public void OnInstanceEnd(InstanceNode node)
        {
            throw new NotSupportedException();
        }

        public RenderNodeAction OnLinkBegin(LinkNode node)
        {
            throw new NotSupportedException();
        }

        public void OnLinkEnd(LinkNode node)
        {
            throw new NotSupportedException();
        }

        public RenderNodeAction OnFaceBegin(FaceNode node)
        {
            throw new NotSupportedException();
        }

        public void OnFaceEnd(FaceNode node)
        {
            throw new NotSupportedException();
        }

        public void OnRPC(RPCNode node)
        {
            throw new NotSupportedException();
        }

        public void OnLight(LightNode node)
        {
            throw new NotSupportedException();
        }

        public void OnMaterial(MaterialNode node)
        {
            throw new NotSupportedException();
        }

        public void OnPolymesh(PolymeshTopology node)
        {
            throw new NotSupportedException();
        }
    }
}
