using Autodesk.Revit.DB;
using System;

namespace Eltador.Revit.Plugin.Views
{
    /// <summary>
    /// An implementation of the Revit API's IExportContext interface.
    /// This class is used by Revit's CustomExporter to read the properties of a view.
    /// </summary>
    public class CameraExportContext : IExportContext
    {
        #region Private

        /// <summary>
        /// Camera information of the currently exported custom view.
        /// </summary>
        public ExportedCameraInfo CameraInfo { get; private set; }

        #endregion
        #region IExportContext

        public bool Start() => true;

        /// <summary>
        /// Nothing to clean up, since only camera data is collected.
        /// </summary>
        public void Finish()
        {
        }

        public bool IsCanceled() => false;

        /// <summary>
        /// Gets camera data of a view.
        /// Called once for the top level view node and not again later on.
        /// Thus it can be used to know when a view export is about to happen.
        /// </summary>
        public RenderNodeAction OnViewBegin(ViewNode node)
        {
            // OnViewBegin runs once for the exported view, so CameraInfo stays null when the
            // export never reaches a view.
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
                //cameraInfo.IsPerspective is obsolete in 2019 and not available in 2018
                IsPerspective = RevitMultiVersion.IsPerspective(cameraInfo)
            };

            //we don't want to export geometry, only enter the ViewBegin method once
            return RenderNodeAction.Skip;
        }

        public void OnViewEnd(ElementId elementId)
        {
        }

        /// <summary>
        /// Skipping every element means the other callbacks should never be reached, so those throw
        /// NotSupportedException to make an unexpected call visible.
        /// </summary>
        public RenderNodeAction OnElementBegin(ElementId elementId) => RenderNodeAction.Skip;

        public void OnElementEnd(ElementId elementId) => throw new NotSupportedException();

        public RenderNodeAction OnInstanceBegin(InstanceNode node) => throw new NotSupportedException();

        public void OnInstanceEnd(InstanceNode node) => throw new NotSupportedException();

        public RenderNodeAction OnLinkBegin(LinkNode node) => throw new NotSupportedException();

        public void OnLinkEnd(LinkNode node) => throw new NotSupportedException();

        public RenderNodeAction OnFaceBegin(FaceNode node) => throw new NotSupportedException();

        public void OnFaceEnd(FaceNode node) => throw new NotSupportedException();

        public void OnRPC(RPCNode node) => throw new NotSupportedException();

        public void OnLight(LightNode node) => throw new NotSupportedException();

        public void OnMaterial(MaterialNode node) => throw new NotSupportedException();

        public void OnPolymesh(PolymeshTopology node) => throw new NotSupportedException();

        #endregion
    }
}
