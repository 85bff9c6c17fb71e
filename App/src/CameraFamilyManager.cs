/*
 * Keeps the document's camera family instances in step with a set of camera parameters: position,
 * pitch and yaw. FindOrPlaceCamera finds camera instances by name and keeps the one in the active
 * design option, or the main model. It deletes any other copies, loads the family if needed, and
 * creates an instance when none is left. It then writes the parameters through ApplyCameraParams.
 * ReadCameraParams turns an instance back into parameters, so an unchanged camera can be returned
 * without opening a transaction. DeleteCameraInstances removes every matching instance in one
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace App
{
    public class CameraFamilyManager
    {
        #region fields

        static readonly ILogger2 logger = LoggerProvider.GetLogger<CameraFamilyManager>();

        private static ILogger2 Logger => logger;

        #endregion

        #region properties

        public static string CameraFamilyName => EmbeddedStrings.GetString(12749);

        #endregion

        #region classmethods

        /// <summary>
        /// Does nothing for a null or invalid document. Any exception is logged at error level and
        /// not rethrown, so callers never see a failure.
        /// </summary>
        public static void DeleteCameraInstances(Document doc)
        {
            if (doc == null || !doc.IsValidObject)
            {
                return;
            }

            try
            {
                // ToList fixes the lazy sequence once, so the count check and the delete both use
                // the same set of elements.
                var cameras = GetCameras(doc).ToList();
                if (cameras.Count == 0)
                {
                    return; // no point opening the transaction if there's nothing there
                }

                using (var trans = new RevitTransaction(doc, EmbeddedStrings.GetString(12776)))
                {
                    doc.Delete(cameras.Select(c => c.Id).ToList());
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                LogWriter.LogException(Logger, ex, EmbeddedStrings.GetString(12831), LogLevel.Error);
            }
        }

        public static FamilyInstance FindOrPlaceCamera(Document doc, CameraDefinitions.CameraParams cam)
        {
            if (doc == null)
            {
                throw new ArgumentNullException(EmbeddedStrings.GetString(12896));
            }

            var cameras = GetCameras(doc).ToList();

            // The active design option id is mapped to null when it is invalid, which stands for
            // the main model. This lets it compare with an instance's DesignOption?.Id, which is
            // null outside any option.
            var designOptionId = DesignOption.GetActiveDesignOptionId(doc);
            if (designOptionId == ElementId.InvalidElementId)
            {
                designOptionId = null;
            }

            var existingCamera = cameras.FirstOrDefault(f => f.DesignOption?.Id == designOptionId);

            if (existingCamera != null)
            {
                // Removing the kept camera leaves only duplicates in the list. The early return
                // needs no duplicates and matching parameters within 0.01. For example, if a
                // second camera exists, the count is 1, so the transaction still runs to delete it
                // and reapply the parameters.
                cameras.Remove(existingCamera);
                if (cameras.Count == 0 && ReadCameraParams(existingCamera).ApproxEquals(cam, 0.01f))
                {
                    return existingCamera;
                }
            }

            using (var trans = new RevitTransaction(doc, EmbeddedStrings.GetString(12913)))
            {
                if (cameras.Count > 0)
                {
                    doc.Delete(cameras.Select(c => c.Id).ToList());
                }

                EnsureCameraFamilyLoaded(doc);
                // The kept camera is reused when there is one. Otherwise a new instance is
                // created, which can be null if the family symbol is missing; then no parameters
                // are applied and null is returned after the commit.
                FamilyInstance camera = existingCamera ?? CreateCamera(doc);
                if (camera != null)
                {
                    ApplyCameraParams(camera, cam);
                }

                trans.Commit();
                return camera;
            }
        }

        public static bool HasCameraName(Element element)
        {
            return element.Name == CameraFamilyName;
        }

        /// <summary>
        /// Roll is always reported as 0. Yaw comes from the location rotation and pitch from a
        /// named parameter, so the camera's location must be a LocationPoint.
        /// </summary>
        public static CameraDefinitions.CameraParams ReadCameraParams(Element camera)
        {
            CameraDefinitions.CameraParams camParams = new CameraDefinitions.CameraParams();

            var location = (LocationPoint)camera.Location;
            camParams.x = (float)location.Point.X;
            camParams.y = (float)location.Point.Y;
            camParams.z = (float)location.Point.Z;

            camParams.roll = 0.0f;

            var pitchP = camera.LookupParameter(EmbeddedStrings.GetString(12966));
            camParams.pitch = (float)pitchP.AsDouble();

            camParams.yaw = (float)location.Rotation;

            return camParams;
        }

        public static void ApplyCameraParams(Element element, CameraDefinitions.CameraParams camParams)
        {
            if (!element.IsValidObject)
            {
                return;
            }

            if (!(element.Location is LocationPoint location))
            {
                return;
            }

            var newPoint = new XYZ(camParams.x, camParams.y, camParams.z);
            // The point is written only when it differs, which avoids needless changes to the
            // element.
            if (location.Point != newPoint)
            {
                location.Point = newPoint;
            }

            SetCameraRotationZ(location, camParams.yaw);

            SetCameraElementVerticalAngle(element, camParams.pitch);
        }

        #endregion

        #region various internal room stuff

        private static void SetCameraElementVerticalAngle(Element element, float pitch)
        {
            FamilyInstance cameraFamilyInstance = element as FamilyInstance;

            if (cameraFamilyInstance != null)
            {
                bool b = cameraFamilyInstance.GetParameters(EmbeddedStrings.GetString(12966))[0].Set(pitch);
            }
        }

        /// <summary>
        /// Rotates about a vertical axis through the current point by the difference between the
        /// target yaw and the current rotation. For example, a current rotation of 0.5 and a yaw of
        /// 1.2 rotate by 0.7.
        /// </summary>
        private static void SetCameraRotationZ(LocationPoint locationPoint, float yaw)
        {
            var startPoint = locationPoint.Point;
            var c = new XYZ(startPoint.X, startPoint.Y, startPoint.Z + 1.0);

            var axis = Line.CreateBound(startPoint, c);

            var d = yaw - (float)locationPoint.Rotation;
            bool b = locationPoint.Rotate(axis, d);
        }

        private static Element GetFamily(Document doc)
        {
            return new FilteredElementCollector(doc)
                .OfClass(typeof(Family)) // should be FilteredElementCollector already limited to families because of the OfClass
                .FirstOrDefault(f => CameraFamilyName == f.Name);
        }

        private static FamilySymbol GetFamilySymbol(Document doc)
        {
            // SingleOrDefault throws if more than one symbol has the camera name, and returns null
            // when none does.
            var uniqueFamilySymbol = new FilteredElementCollector(doc)
                .OfClass(typeof(FamilySymbol))
                .SingleOrDefault(singleOrDefaultPredicate => CameraFamilyName == singleOrDefaultPredicate.Name);
#pragma warning disable IDE0019 // Use pattern matching
            return uniqueFamilySymbol as FamilySymbol;
#pragma warning restore IDE0019 // Use pattern matching
        }

        /// <summary>
        /// Matches instances by their Name against the camera family name. The result is lazy, so
        /// each enumeration queries the document again.
        /// </summary>
        private static IEnumerable<FamilyInstance> GetCameras(Document doc)
        {
            var coll = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance));
            foreach (var el in coll)
            {
                if (el.Name == CameraFamilyName)
                {
                    yield return (FamilyInstance)el;
                }
            }
        }

        private static void EnsureCameraFamilyLoaded(Document doc)
        {
            if (GetFamily(doc) == null)
            {
                bool b = DocumentHelper.LoadFamily(doc, CameraFamilyName);
            }
        }

        private static FamilyInstance CreateCamera(Document doc)
        {
            var symbol = GetFamilySymbol(doc);
            if (symbol != null)
            {
                if (!symbol.IsActive) // can't create an instance of a non-active family symbol
                {
                    symbol.Activate();
                }

                // The instance is placed at the origin. FindOrPlaceCamera then moves and rotates
                // it through ApplyCameraParams.
                var xyz = new XYZ(0, 0, 0);

                var com = doc.Create.NewFamilyInstance(xyz, symbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                if (com.HasPhases()) // handle phased doc
                {
                    // When the element has phases, its created phase is set to the looked-up
                    // phase, but only if that phase is found.
                    var beforeId = DocumentHelper.FindPhaseId(EmbeddedStrings.GetString(12977), doc);
                    if (beforeId != null)
                    {
                        com.CreatedPhaseId = beforeId;
                    }
                }

                return com;
            }

            LogWriter.LogError(Logger, EmbeddedStrings.GetString(12994));
            return null;
        }

        #endregion
    }
}
