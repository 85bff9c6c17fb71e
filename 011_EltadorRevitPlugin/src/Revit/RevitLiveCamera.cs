/*
 * Keeps one Revit family instance named EltadorCamera in the document that follows the live
 * viewport's perspective camera. RevitLiveCamera does the document work: it finds instances by
 * name, deletes extra ones, loads the family and places an instance, then writes the position, yaw
 * and pitch. RevitLiveCameraObserver subscribes to Revit's DocumentChanged and Idling events and
 * to the rendering state. On each idle tick it captures the viewport camera and compares it with
 * the last camera it wrote. When the camera moved or turned beyond tolerance, it writes the new
 * pose in its own transaction. The observer's cached instance and last camera are cleared by
 * CreateOrDeleteLiveCameraInstance before cameras are recreated or deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.Revit.Plugin.Export;
using Eltador.Revit.Plugin;
using GlmSharp;

namespace Eltador.Revit.Plugin.Revit
{
    public class RevitLiveCamera
    {
        private readonly RevitUtils _revitUtils;

        public const string FamilyName = "EltadorCamera";
        private readonly ILogger _logger;
        private const double OffsetBetweenYawAndRotation = Math.PI;

        public RevitLiveCamera(RevitUtils revitUtils, ILogger logger)
        {
            _revitUtils = revitUtils;
            _logger = logger;
        }

        /// <summary>
        /// Deletes every EltadorCamera instance in one transaction. Any exception is logged and
        /// swallowed, so callers never see a failure.
        /// </summary>
        public void RemoveAllCamerasFromDocument(ICadDocument cadDocument)
        {
            // The cast requires a RevitDocument; any other ICadDocument throws
            // InvalidCastException here.
            Document document = ((RevitDocument)cadDocument).Document;
            if (!document.IsValidObject)
            {
                return;
            }
            try
            {
                List<FamilyInstance> allCamerasInDocument = GetAllCamerasInDocument(cadDocument).ToList();
                // Returning early means no transaction is opened when there is nothing to delete.
                if (allCamerasInDocument.Count == 0)
                {
                    return;
                }
                using (SafeTransaction safeTransaction = new SafeTransaction(document, Localization.Revit.LiveCamera_RemoveAll_Name))
                {
                    document.Delete(allCamerasInDocument.Select((FamilyInstance x) => x.Id).ToList());
                    safeTransaction.Commit();
                }
            }
            catch (Exception e)
            {
                _logger.LogException(e, "Error while removing all cameras");
            }
        }

        /// <summary>
        /// Leaves at most one camera: the one in the active design option, or in the main model
        /// when no option is active. It returns that camera, or null if the document is invalid or
        /// no instance could be placed. If that camera is the only one and already matches the
        /// given camera within the tolerance, it is returned without opening a transaction.
        /// Otherwise one transaction deletes the others, loads the family if needed, places an
        /// instance if none was found, and writes the camera parameters.
        /// </summary>
        public FamilyInstance EnsureOneCameraInDocument(ICadDocument cadDocument, Camera camera)
        {
            Document document = ((RevitDocument)cadDocument).Document;
            if (!document.IsValidObject)
            {
                return null;
            }
            List<FamilyInstance> source = GetAllCamerasInDocument(cadDocument).ToList();
            ElementId activeDesignOptionId = DesignOption.GetActiveDesignOptionId(document);
            // InvalidElementId is mapped to null so it compares equal to DesignOption?.Id, which
            // is null for elements in the main model.
            if (activeDesignOptionId == ElementId.InvalidElementId)
            {
                activeDesignOptionId = null;
            }
            FamilyInstance familyInstance = source.FirstOrDefault((FamilyInstance x) => x.DesignOption?.Id == activeDesignOptionId);
            if (familyInstance != null)
            {
                source.Remove(familyInstance);
                // The check runs only when the match was the sole camera, because any extra
                // instance still has to be deleted.
                if (source.Count == 0 && RevitCameraUtils.ApproximatelyEquals(RevitCameraUtils.ConvertToCamera(familyInstance), camera, 0.009999999776482582))
                {
                    return familyInstance;
                }
            }
            using (SafeTransaction safeTransaction = new SafeTransaction(document, Localization.Revit.LiveCamera_Update_Name))
            {
                if (source.Count > 0)
                {
                    document.Delete(source.Select((FamilyInstance x) => x.Id).ToList());
                }
                LoadCameraFamilyIfNotExistent(document);
                // An existing instance is reused; a new one is placed only when none matched the
                // active design option.
                familyInstance = (familyInstance ?? SpawnNewCamera(document));
                if (familyInstance != null)
                {
                    SetCameraParams(familyInstance, camera);
                }
                safeTransaction.Commit();
                return familyInstance;
            }
        }

        /// <summary>
        /// The match is on Name only, so this predicate works for Family, FamilySymbol and
        /// FamilyInstance elements alike.
        /// </summary>
        public bool IsCameraElement(Element element)
        {
            return element.Name == FamilyName;
        }

        /// <summary>
        /// Only perspective cameras on point-located elements are applied; anything else returns
        /// without a change. The position is mapped into Revit coordinates through
        /// InverseWorldTransformation. Yaw and pitch are taken from the orientation and roll is
        /// dropped. The caller must have a transaction open, because this modifies the element.
        /// </summary>
        public void SetCameraParams(Element cameraElement, Camera abstractCamera)
        {
            if (!cameraElement.IsValidObject)
            {
                return;
            }
            PerspectiveCamera perspectiveCamera = abstractCamera as PerspectiveCamera;
            if (perspectiveCamera == null || cameraElement.Location is not LocationPoint locationPoint)
            {
                return;
            }
            dvec4 dvec = RevitGeometryParser.InverseWorldTransformation * new dvec4(perspectiveCamera.Position, 1.0);
            XYZ xYZ = new XYZ(dvec.x, dvec.y, dvec.z);
            // The point is assigned only when it differs, which skips an element write for a
            // camera that only turned.
            if (locationPoint.Point != xYZ)
            {
                locationPoint.Point = xYZ;
            }
            Calculator.ExtractEulerAngles(perspectiveCamera.Orientation, out double yaw, out double pitch, out double _, 1E-12);
            // The stored rotation is yaw minus π. For example, a yaw of π gives a rotation of 0.
            SetYaw(locationPoint, yaw - 3.1415926535897931);
            SetPitch(cameraElement, pitch);
        }

        /// <summary>
        /// Writes the first parameter named Pitch, so the family must define one. Elements that are
        /// not a FamilyInstance are left unchanged.
        /// </summary>
        private static void SetPitch(Element cameraElement, double pitch)
        {
            if (cameraElement is FamilyInstance familyInstance)
            {
                familyInstance.GetParameters("Pitch")[0].Set(pitch);
            }
        }

        /// <summary>
        /// Rotates about a vertical axis through the element's own point by the difference between
        /// the target and the current rotation, so the result is absolute. For example, a current
        /// rotation of 0.5 and a target of 2.0 rotate by 1.5.
        /// </summary>
        private static void SetYaw(LocationPoint location, double yaw)
        {
            XYZ point = location.Point;
            XYZ secondPoint = new XYZ(point.X, point.Y, point.Z + 1.0);
            Line axis = Line.CreateBound(point, secondPoint);
            double angle = yaw - location.Rotation;
            location.Rotate(axis, angle);
        }

        private Element GetCameraFamily(Document document)
        {
            return new FilteredElementCollector(document).OfClass(typeof(Family)).FirstOrDefault(IsCameraElement);
        }

        private FamilySymbol GetCameraFamilySymbol(Document document)
        {
            // SingleOrDefault throws if more than one symbol carries the camera name.
            return new FilteredElementCollector(document).OfClass(typeof(FamilySymbol)).SingleOrDefault(IsCameraElement) as FamilySymbol;
        }

        /// <summary>
        /// A lazy iterator over every FamilyInstance whose name equals FamilyName. Callers call
        /// ToList before deleting anything.
        /// </summary>
        private static IEnumerable<FamilyInstance> GetAllCamerasInDocument(ICadDocument cadDocument)
        {
            Document document = ((RevitDocument)cadDocument).Document;
            foreach (Element item in new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)))
            {
                if (item.Name == FamilyName)
                {
                    yield return (FamilyInstance)(object)item;
                }
            }
        }

        private void LoadCameraFamilyIfNotExistent(Document document)
        {
            // The family file is loaded only when no Family with the camera name exists yet.
            if (GetCameraFamily(document) == null)
            {
                _revitUtils.LoadFamily(document, FamilyName);
            }
        }

        /// <summary>
        /// Places a camera at the origin, and SetCameraParams moves it afterwards. The created
        /// phase is set to "Existing" when such a phase exists. If the family symbol is missing,
        /// the error is logged and null is returned.
        /// </summary>
        private FamilyInstance SpawnNewCamera(Document document)
        {
            FamilySymbol cameraFamilySymbol = GetCameraFamilySymbol(document);

            if (cameraFamilySymbol != null)
            {
                if (!cameraFamilySymbol.IsActive)
                {
                    // Revit requires a symbol to be active before instances of it can be placed.
                    cameraFamilySymbol.Activate();
                }
                XYZ xyz = new XYZ(0.0, 0.0, 0.0);
                FamilyInstance familyInstance = document.Create.NewFamilyInstance(xyz, cameraFamilySymbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);

                if (familyInstance.HasPhases())
                {
                    ElementId phaseId = RevitUtils.GetPhaseId("Existing", document);
                    if (phaseId != null)
                    {
                        familyInstance.CreatedPhaseId = phaseId;
                    }
                }
                return familyInstance;
            }
            _logger.LogError("Revit Live Camera could not be created");
            return null;
        }
    }

    public partial class RevitLiveCameraObserver
    {
        /// <summary>
        /// Position tolerance passed to dvec3.ApproxEqual in HasCameraTransformationChanged.
        /// </summary>
        public const float MaxDelta = 0.01f;

        private readonly UIControlledApplication _application;

        private readonly IRevitApiDispatcher _revitDispatcher;

        private readonly ILogger _logger;

        private readonly RevitLiveCamera _revitLiveCamera;

        private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;

        private Camera _lastCamera;

        /// <summary>
        /// Can become invalid when the element is deleted, so each use checks IsValidObject first.
        /// </summary>
        private FamilyInstance _cameraInstance;

        public ElementId RevitLiveCameraId => (_cameraInstance == null || !_cameraInstance.IsValidObject) ? null : _cameraInstance.Id;

        /// <summary>
        /// The constructor subscribes to events at once, so the observer is live from the moment it
        /// is built.
        /// </summary>
        public RevitLiveCameraObserver(UIControlledApplication application, IRevitApiDispatcher revitDispatcher, ILogger logger, RevitLiveCamera revitLiveCamera, CurrentRenderingStateProvider currentRenderingStateProvider)
        {
            _application = application;
            _revitDispatcher = revitDispatcher;
            _logger = logger;
            _revitLiveCamera = revitLiveCamera;
            _currentRenderingStateProvider = currentRenderingStateProvider;
            BindToEvents();
        }

        public void Shutdown()
        {
            _application.Idling -= OnIdling;
            _application.ControlledApplication.DocumentChanged -= OnDocumentChanged;
        }

        private void BindToEvents()
        {
            _application.ControlledApplication.DocumentChanged += OnDocumentChanged;
            _application.Idling += OnIdling;
            _currentRenderingStateProvider.CurrentStateChanged += OnCurrentRendererStateChanged;
        }

        private void OnIdling(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs idlingEventArgs)
        {
            // When the camera is being tracked, SetRaiseWithoutDelay makes Revit raise Idling
            // again at once, so the viewport is polled continuously.
            if (ReadEltadorCamera())
            {
                idlingEventArgs.SetRaiseWithoutDelay();
            }
        }

        /// <summary>
        /// Returns true whenever tracking is active: live camera enabled, a viewport present, a
        /// valid instance and a successful capture. This holds even when nothing changed. The
        /// camera is written only when it moved or turned beyond the tolerances.
        /// </summary>
        private bool ReadEltadorCamera()
        {
            RenderingState currentState = _currentRenderingStateProvider.CurrentState;
            if (!currentState.IsLiveCameraEnabled || currentState.LiveViewport == null)
            {
                return false;
            }
            if (_cameraInstance == null || !_cameraInstance.IsValidObject)
            {
                return false;
            }
            Camera camera;
            try
            {
                camera = currentState.LiveViewport.CaptureCurrentViewport().Camera;
            }
            catch (Exception)
            {
                // A failed capture skips this tick and pauses the fast idling loop until the next
                // Idling event.
                return false;
            }
            if (HasCameraTransformationChanged(camera))
            {
                _lastCamera = camera;
                using SafeTransaction safeTransaction = new SafeTransaction(((Element)_cameraInstance).Document, Localization.Revit.LiveCamera_Update_Name);
                _revitLiveCamera.SetCameraParams(_cameraInstance, camera);
                safeTransaction.Commit();
            }
            return true;
        }

        /// <summary>
        /// Clears the cached instance and last camera first, so nothing from an earlier state is
        /// reused. With live camera enabled and a viewport present, it makes sure one camera exists
        /// and caches it, with the captured camera as the baseline. Otherwise it deletes all
        /// cameras. If the capture fails, the cache stays empty and no camera is added or removed.
        /// </summary>
        private void CreateOrDeleteLiveCameraInstance(ICadDocument cadDocument)
        {
            if (!((RevitDocument)cadDocument).Document.IsValidObject)
            {
                return;
            }
            _cameraInstance = null;
            _lastCamera = null;
            var renderingState = _currentRenderingStateProvider.CurrentState;
            if (renderingState.IsLiveCameraEnabled && renderingState.LiveViewport != null)
            {
                Camera camera;
                try
                {
                    camera = renderingState.LiveViewport.CaptureCurrentViewport().Camera;
                }
                catch (Exception)
                {
                    return;
                }
                _cameraInstance = _revitLiveCamera.EnsureOneCameraInDocument(cadDocument, camera);
                _lastCamera = camera;
            }
            else
            {
                _revitLiveCamera.RemoveAllCamerasFromDocument(cadDocument);
            }
        }

        /// <summary>
        /// Cameras of the same type count as unchanged when the positions agree within MaxDelta and
        /// the absolute quaternion dot product is above the threshold. The absolute value is used
        /// because q and −q describe the same rotation. For example, a dot of −0.995 counts as
        /// unchanged and 0.98 counts as changed. A null baseline or a change of camera type always
        /// counts as changed.
        /// </summary>
        private bool HasCameraTransformationChanged(Camera camera)
        {
            if (_lastCamera is PerspectiveCamera perspectiveCamera && camera is PerspectiveCamera perspectiveCamera2)
            {
                return !dvec3.ApproxEqual(perspectiveCamera.Position, perspectiveCamera2.Position, MaxDelta) || !(Math.Abs(dquat.Dot(perspectiveCamera.Orientation, perspectiveCamera2.Orientation)) > 0.99000000022351742);
            }
            if (_lastCamera is OrthogonalCamera orthogonalCamera && camera is OrthogonalCamera orthogonalCamera2)
            {
                return !dvec3.ApproxEqual(orthogonalCamera.Position, orthogonalCamera2.Position, MaxDelta) || !(Math.Abs(dquat.Dot(orthogonalCamera.Orientation, orthogonalCamera2.Orientation)) > 0.99000000022351742);
            }
            return true;
        }
    }
}
