/*
 * Shared Revit helpers. Equality of two documents, loading a family file found through the family
 * path helper, and picking a point on a planar face with an optional offset. It also looks up a
 * phase by name and strips forbidden characters from element names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Eltador.Localization;
using Eltador.Revit.Plugin;

namespace Eltador.Revit.Plugin.Revit
{
    public class RevitUtils
    {
        /// <summary>
        /// Characters that SanitizeElementName strips from element names.
        /// </summary>
        private static readonly HashSet<char> ForbiddenCharacters = new HashSet<char>("\\:{}[]|;<>?`~%");
        private readonly ILogger _logger;

        private readonly IEltadorFamilyPathHelper _familyPathHelper;

        public RevitUtils(ILogger logger, IEltadorFamilyPathHelper familyPathHelper)
        {
            _logger = logger;
            _familyPathHelper = familyPathHelper;
        }

        /// <summary>
        /// Two nulls count as equal. One null, or either document invalid, counts as not equal.
        /// </summary>
        public static bool AreEqual(Document d1, Document d2)
        {
            if (d1 == null && d2 == null)
            {
                return true;
            }
            if (d1 == null || d2 == null)
            {
                return false;
            }
            if (!d1.IsValidObject || !d2.IsValidObject)
            {
                return false;
            }
            return d1.Equals(d2);
        }

        /// <summary>
        /// Returns false only for a null document or an exception, which is logged. If no path is
        /// found, the method returns true without loading. If Revit's load reports false, a dialog
        /// is shown and true is still returned.
        /// </summary>
        public bool LoadFamily(Document document, string familyFileName)
        {
            string familyFilePath = string.Empty;
            try
            {
                if (document == null)
                {
                    return false;
                }
                if (_familyPathHelper.TryGetEltadorFamilyFilePath(familyFileName, out familyFilePath) && !document.LoadFamily(familyFilePath, new OverwriteLoadOptions(), out var _))
                {
                    TaskDialog.Show("Eltador", string.Format(Localization.Revit.Utils_FamilyLoadError_Body, familyFileName, familyFilePath));
                }
            }
            catch (Exception e)
            {
                _logger.LogException(e, string.Format("Failed to load Revit Family '{0}' from {1}", familyFileName, familyFilePath), LogLevel.Requirement);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The user picks a face; stairs are rejected with a dialog. For a planar face, the normal
        /// and origin are mapped through the last GeometryInstance transform found in the element's
        /// geometry. A sketch plane is made from them and set on the active view, and then the user
        /// picks a point. Cancelling either pick gives a canceled result. A non-planar face or a
        /// missing element gives a failed result.
        /// </summary>
        internal PickPointResult SetWorkPlaneAndPickPoint(UIDocument uiDoc, float pointOffset)
        {
            Document document = uiDoc.Document;
            XYZ viewPoint = null;
            Reference reference;
            try
            {
                reference = uiDoc.Selection.PickObject(ObjectType.Face, Localization.Revit.Utils_PickPlanar_HelpText);
                if (reference == null)
                {
                    return PickPointResult.CreateFailedResult();
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return PickPointResult.CreateCanceledResult();
            }
            Element element = document.GetElement(reference.ElementId);
            if (element is Stairs)
            {
                TaskDialog.Show(Localization.Revit.Utils_PickPlanar_Error_Title, Localization.Revit.Utils_PickPlanar_StairsError_Body);
                return PickPointResult.CreateFailedResult();
            }
            if (element != null && element.GetGeometryObjectFromReference(reference) is PlanarFace face)
            {
                GeometryElement geometryElement = element.get_Geometry(new Options());
                Transform transform = null;
                foreach (GeometryObject item in geometryElement)
                {
                    // If several geometry instances exist, the last one's transform wins.
                    if (item is GeometryInstance && null != item)
                    {
                        transform = ((GeometryInstance)item).Transform;
                    }
                }
                if (face != null)
                {
                    XYZ faceNormal = RevitMultiVersion.GetFaceNormal(face);
                    XYZ normal = (transform != null) ? transform.OfVector(faceNormal) : faceNormal;
                    XYZ origin = (transform != null) ? transform.OfPoint(face.Origin) : face.Origin;
                    Plane plane = RevitMultiVersion.CreatePlaneByNormalAndOrigin(normal, origin);
                    using (Transaction transaction = new Transaction(document))
                    {
                        transaction.Start(Localization.Revit.Utils_PickPlanar_SetTempPlane_Body);
                        SketchPlane activeSketchPlane = SketchPlane.Create(document, plane);
                        try
                        {
                            uiDoc.ActiveView.SketchPlane = activeSketchPlane;
                        }
                        catch (Autodesk.Revit.Exceptions.ArgumentException ex2)
                        {
                            TaskDialog.Show(Localization.Revit.Utils_PickPlanar_Error_Title, string.Format(Localization.Revit.Utils_PickPlanar_Error_Body, ex2.Message));
                            _logger.LogException(ex2);
                            return PickPointResult.CreateFailedResult();
                        }
                        try
                        {
                            // If the view cannot show the work plane, the error is ignored and
                            // picking continues.
                            uiDoc.ActiveView.ShowActiveWorkPlane();
                        }
                        catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                        {
                        }
                        try
                        {
                            viewPoint = uiDoc.Selection.PickPoint(Localization.Revit.Utils_PickPlanar_PickPoint_HelpText);
                            // Offsets the picked point along the transformed face normal by
                            // pointOffset.
                            viewPoint += (double)pointOffset * normal;
                        }
                        catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                        {
                            return PickPointResult.CreateCanceledResult();
                        }
                    }
                }
            }
            if (viewPoint == null)
            {
                return PickPointResult.CreateFailedResult();
            }
            return PickPointResult.CreateSuccessfulResult(viewPoint);
        }

        /// <summary>
        /// Returns the id of the first phase whose name matches exactly (case-sensitive), or null
        /// if none matches.
        /// </summary>
        internal static ElementId GetPhaseId(string phaseName, Document doc)
        {
            FilteredElementCollector filteredElementCollector = new FilteredElementCollector(doc);
            filteredElementCollector.OfClass(typeof(Phase));
            List<Element> source = (from phase in filteredElementCollector
                                    where phase.Name.Equals(phaseName)
                                    select phase).ToList();
            if (!source.Any())
            {
                return null;
            }
            return source.First().Id;
        }

        /// <summary>
        /// Removes forbidden characters, collapses double spaces and trims the ends. For example,
        /// "Wall: [A]" becomes "Wall A". The replace runs once, so three spaces in a row become
        /// two.
        /// </summary>
        public static string SanitizeElementName(string name)
        {
            List<char> source = name.ToList();
            source.RemoveAll(ForbiddenCharacters.Contains);
            return new string(source.ToArray()).Replace("  ", " ").Trim();
        }
    }
}
