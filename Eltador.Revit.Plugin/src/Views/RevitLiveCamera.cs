/*
 * Maintains the live-camera family instance in a Revit document, where elements whose name equals
 * FamilyName stand for the Eltador camera. EnsureOneCameraInDocument keeps at most one such
 * instance: it reuses the one in the active design option when it can, and otherwise loads the
 * family and places a new instance, all inside one transaction. SetCameraParams writes a
 * perspective camera back as the instance's location point, its rotation about the vertical axis
 * and its Pitch parameter, reversing RevitCameraUtils.ConvertToCamera.
 * RemoveAllCamerasFromDocument deletes every such instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.Localization;
using Eltador.Revit.Plugin.Documents;
using Eltador.Revit.Plugin.RenderingSync.Geometry;
using GlmSharp;

namespace Eltador.Revit.Plugin.Views
{
    /// <summary>
    ///     Interface exposing methods for manipulating the RevitLiveCamera model.
    /// </summary>
    public class RevitLiveCamera
    {
        /// <summary>
        /// Camera families, symbols and instances are all recognized by this element name, and the
        /// same name is passed to RevitUtils.LoadFamily.
        /// </summary>
        public const string FamilyName = "EltadorCamera";

        /// <summary>
        /// Subtracted from the extracted yaw before it becomes the location rotation, which undoes
        /// the addition in RevitCameraUtils.ConvertToCamera.
        /// </summary>
        private const double OffsetBetweenYawAndRotation = 3.141592653589793;

        private readonly ILogger _logger;

        private readonly RevitUtils _revitUtils;

        /// <summary>
        ///     Constructor for dependency injection.
        /// </summary>
        /// <param name="revitUtils">Revit utils helper.</param>
        /// <param name="logger">Logging framework.</param>
        public RevitLiveCamera(RevitUtils revitUtils, ILogger logger)
        {
            _revitUtils = revitUtils;
            _logger = logger;
        }

        /// <summary>
        ///     Remove all cameras (enumerable) from document.
        /// </summary>
        public void RemoveAllCamerasFromDocument(ICadDocument cadDocument)
        {
            var document = ((RevitDocument) cadDocument).Document;
            if (!document.IsValidObject)
            {
                return;
            }

            try
            {
                // The instances are gathered once, so the empty check and the delete work on the
                // same set; when there are none, no transaction is opened.
                var camerasInDocumentEnumerable = GetAllCamerasInDocument(cadDocument).ToList();
                if (camerasInDocumentEnumerable.Count == 0) //nothing to delete
                {
                    return;
                }

                using (var transaction = new SafeTransaction(document, Eltador.Localization.Revit.LiveCamera_RemoveAll_Name))
                {
                    document.Delete(camerasInDocumentEnumerable.Select(x => x.Id).ToList());
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                // Any failure, including one inside the transaction, is logged and not rethrown.
                _logger.LogException(e, $"Error while removing all cameras");
            }
        }

        public FamilyInstance EnsureOneCameraInDocument(ICadDocument cadDocument, Camera camera)
        {
            var document = ((RevitDocument) cadDocument).Document;
            if (!document.IsValidObject)
            {
                return null;
            }

            var camerasInDocumentEnumerable = GetAllCamerasInDocument(cadDocument).ToList();

            var activeDesignOptionElementId = DesignOption.GetActiveDesignOptionId(document);
            if (activeDesignOptionElementId == ElementId.InvalidElementId)
            {
                // Having no active design option maps to null, so it equals the DesignOption?.Id
                // of instances in the main model, which have no design option.
                activeDesignOptionElementId = null;
            }

            // Only the first camera in the active design option becomes a candidate for reuse;
            // every other camera is deleted below.
            var cameraInstance = camerasInDocumentEnumerable.FirstOrDefault(
                x => x.DesignOption?.Id == activeDesignOptionElementId);

            // Check if camera can be reused or not
            if (cameraInstance != null)
            {
                camerasInDocumentEnumerable.Remove(cameraInstance);
                // The candidate is returned without a transaction only when it was the sole camera
                // and already matches within 0.01. Otherwise it is still reused, but its
                // parameters are rewritten inside the transaction.
                if (camerasInDocumentEnumerable.Count == 0 &&
                    RevitCameraUtils.ApproximatelyEquals(RevitCameraUtils.ConvertToCamera(cameraInstance), camera, 0.01f))
                {
                    return cameraInstance;
                }
            }

            using (var transaction = new SafeTransaction(document, Eltador.Localization.Revit.LiveCamera_Update_Name))
            {
                // Delete all other camera instances, if there still are any
                if (camerasInDocumentEnumerable.Count > 0)
                {
                    document.Delete(camerasInDocumentEnumerable.Select(x => x.Id).ToList());
                }

                // This runs inside the transaction because loading a family modifies the document.
                LoadCameraFamilyIfNotExistent(document);
                
                // A new instance is placed at the origin and then moved by SetCameraParams. If
                // spawning fails, the transaction is still committed and null is returned.
                cameraInstance = cameraInstance ?? SpawnNewCamera(document);

                if (cameraInstance != null)
                {
                    SetCameraParams(cameraInstance, camera);
                }

                transaction.Commit();
                return cameraInstance;
            }
        }

        public bool IsCameraElement(Element element)
        {
            // Only the element name is compared, so families, symbols and instances named
            // FamilyName all match.
            return element.Name == FamilyName;
        }

        /// <summary>
        ///     Sets the specified camera instance in Eltador to the specified parameters.
        /// </summary>
        /// <param name="cameraElement">
        ///     The camera element representing the interactive camera to update.
        /// </param>
        /// <param name="abstractCamera">Instantiated Eltador camera.</param>
        public void SetCameraParams(Element cameraElement, Camera abstractCamera)
        {
            if (!cameraElement.IsValidObject)
            {
                return;
            }

            var perspectiveCamera = abstractCamera as PerspectiveCamera;
            // Only perspective cameras on point-located elements are written; an orthogonal camera
            // leaves the element unchanged.
            if (!(cameraElement.Location is LocationPoint location) || perspectiveCamera == null)
            {
                return;
            }

            // Manual Camera Placement
            var newPosition = RevitGeometryParser.InverseWorldTransformation *
                              new dvec4(perspectiveCamera.Position, 1);
            // The inverse world transformation brings the position back into Revit coordinates,
            // the opposite of the mapping in RevitCameraUtils.
            var newLocationPoint = new XYZ(newPosition.x, newPosition.y, newPosition.z);
            if (location.Point != newLocationPoint)
            {
                location.Point = newLocationPoint;
            }

            Calculator.ExtractEulerAngles(perspectiveCamera.Orientation,
                                          out var yaw,
                                          out var pitch,
                                          out var roll);

            // Matching orientation
            SetYaw(location, yaw - OffsetBetweenYawAndRotation);
            SetPitch(cameraElement, pitch);
        }

        /// <summary>
        ///     Sets the camera instances pitch to the specified pitch.
        /// </summary>
        /// <param name="cameraElement">The camera element representing the interactive camera to update</param>
        /// <param name="pitch">The pitch to set</param>
        private static void SetPitch(Element cameraElement, double pitch)
        {
            if (cameraElement is FamilyInstance cameraInstance)
            {
                // Requires the instance to have a Pitch parameter, and the first match receives
                // the value. Elements that are not a FamilyInstance are left as they are.
                cameraInstance.GetParameters("Pitch")[0].Set(pitch);
            }
        }

        /// <summary>
        ///     Sets yaw of the camera instance to the specified yaw.
        /// </summary>
        /// <param name="location">The LocationPoint representing the cameras location</param>
        /// <param name="yaw">The yaw to set</param>
        private static void SetYaw(LocationPoint location, double yaw)
        {
            var axisReferencePoint = location.Point;
            var lineEnd = new XYZ(axisReferencePoint.X, axisReferencePoint.Y, axisReferencePoint.Z + 1);
            var axisOfRotation = Line.CreateBound(axisReferencePoint, lineEnd);

            // Rotate is relative, so the current rotation is subtracted to reach an absolute yaw.
            // For example, a rotation of 0.5 and a yaw of 1.2 rotate the element by 0.7 about a
            // vertical axis through its point.
            var angle = yaw - location.Rotation;

            location.Rotate(axisOfRotation, angle);
        }

        private Element GetCameraFamily(Document document)
        {
            // The first family named FamilyName; when there is none, LoadCameraFamilyIfNotExistent
            // loads it.
            return new FilteredElementCollector(document).OfClass(typeof(Family)).FirstOrDefault(IsCameraElement);
        }

        private FamilySymbol GetCameraFamilySymbol(Document document)
        {
            // SingleOrDefault expects at most one symbol with this name and throws if there are
            // more.
            return new FilteredElementCollector(document).OfClass(typeof(FamilySymbol)).SingleOrDefault(IsCameraElement) as FamilySymbol;
        }

        private static IEnumerable<FamilyInstance> GetAllCamerasInDocument(ICadDocument cadDocument)
        {
            // Lazy: elements are filtered by name as the caller enumerates, which is why callers
            // call ToList before deleting.
            var eltadorCamerasCollector = new FilteredElementCollector(((RevitDocument) cadDocument).Document).OfClass(typeof(FamilyInstance));
            foreach (var currCamera in eltadorCamerasCollector)
            {
                if (currCamera.Name == FamilyName)
                {
                    yield return (FamilyInstance) currCamera;
                }
            }
        }

        private void LoadCameraFamilyIfNotExistent(Document document)
        {
            if (GetCameraFamily(document) == null)
            {
                _revitUtils.LoadFamily(document, FamilyName);
            }
        }

        /// <summary>
        ///     Spawns a new interactive camera in the Revit document.
        /// </summary>
        /// <returns>
        ///     A new <see cref="Autodesk.Revit.DB.FamilyInstance"/> object
        ///     representing the interactive camera.
        /// </returns>
        private FamilyInstance SpawnNewCamera(Document document)
        {
            var symbol = GetCameraFamilySymbol(document);
            if (symbol != null)
            {
                if (!symbol.IsActive)
                {
                    // Revit requires an inactive symbol to be activated before an instance of it
                    // can be placed.
                    symbol.Activate();
                }

                var origin = new XYZ(0, 0, 0);
                var instance = document.Create.NewFamilyInstance(
                                                                 origin,
                                                                 symbol,
                                                                 StructuralType.NonStructural);

                // Set a valid phase on this camera when the document is multiphase
                if (instance.HasPhases())
                {
                    // A created phase is set only when a phase named Existing is found; otherwise
                    // the instance keeps its default phase.
                    var existingPhaseId = RevitUtils.GetPhaseId("Existing", document);
                    if (existingPhaseId != null)
                    {
                        instance.CreatedPhaseId = existingPhaseId;
                    }
                }

                return instance;
            }

            // Reached when no symbol named FamilyName exists, even after
            // LoadCameraFamilyIfNotExistent has run.
            _logger.LogError("Revit Live Camera could not be created");

            return null;
        }
    }
}
