using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App
{
    /// <summary>
    /// This class provides helpers for documents and families.
    /// </summary>
    internal class DocumentHelper
    {
        private const string FamilyLoadFailedFormat = "Current {0} family does not exist and cannot be created from {1}";

        private static readonly ILogger2 LoggerInstance = LoggerProvider.GetLogger<DocumentHelper>();

        /// <summary>
        /// The set is built from an embedded string, and each of its characters is one character to
        /// strip.
        /// </summary>
        private static readonly HashSet<char> InvalidCharacters = new HashSet<char>(EmbeddedStrings.GetString(5448));

        private static ILogger2 Logger
        {
            get
            {
                return LoggerInstance;
            }
        }

        /// <summary>
        /// Checks whether two documents are the same.
        /// </summary>
        /// <param name="lhs">The first document.</param>
        /// <param name="rhs">The second document.</param>
        /// <returns>True if both are null or both are the same valid document.</returns>
        public static bool AreSameDocument(Document lhs, Document rhs)
        {
            // If both are null, return true.
            if (((object)lhs == null) && ((object)rhs == null))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)lhs == null) || ((object)rhs == null))
            {
                return false;
            }

            // A document that is closed or invalidated is never treated as equal, even to itself.
            if (!lhs.IsValidObject || !rhs.IsValidObject)
            {
                return false;
            }

            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Loads a family file into current document.
        /// </summary>
        /// <param name="doc">A given document.</param>
        /// <param name="familyName">Name of the family file loaded.</param>
        /// <returns>Returns true or false.</returns>
        public static bool LoadFamily(Document doc, string familyName)
        {
            // This is declared outside the try so the catch can include the path in its log
            // message.
            string familyPath = string.Empty;
            try
            {
                if (doc == null)
                {
                    return false;
                }

                // The locator is resolved from the plugin's Unity container on every call.
                FamilyFileLocator familyFileLocator = Eltador.Revit.Plugin.EltadorRevitPlugin.Instance.Container.Resolve<FamilyFileLocator>();

                if (familyFileLocator.FindFamilyFile(familyName, out familyPath))
                {
                    Family loadedFamily;
                    if (!doc.LoadFamily(familyPath, new FamilyLoadOptions(), out loadedFamily))
                    {
                        TaskDialog.Show(EmbeddedStrings.GetString(4206),
                            string.Format(FamilyLoadFailedFormat, familyName, familyPath));
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exception)
            {
                LogWriter.LogException(Logger, exception, string.Format(FamilyLoadFailedFormat, familyName, familyPath), LogLevel.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the selected face's coordinate.
        /// </summary>
        /// <param name="uiDoc">A given uiDoc.</param>
        /// <param name="distanceOfOffest">Distance of off set.</param>
        /// <param name="newPoint">New post after off set.</param>
        /// <returns>True or false for getting the point of the selected face.</returns>
        internal static bool PickFaceOffsetPoint(UIDocument uiDoc, float distanceOfOffest, out XYZ newPoint)
        {
            newPoint = null;

            Document doc = uiDoc.Document;
            Reference reference;
            try
            {
                reference = uiDoc.Selection.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Face, EmbeddedStrings.GetString(4966));
                if (reference == null)
                {
                    return false;
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return false;
            }

            //get the selected face`s normal
            Element element = doc.GetElement(reference.ElementId);
            // Stairs are rejected before any geometry work, and the user is asked to pick a wall
            // or floor face.
            if (element is Stairs)
            {
                TaskDialogResult result = TaskDialog.Show("Warning", "Please select the wall or floor face.");
                return false;
            }

            if (element != null)
            {
                PlanarFace face = element.GetGeometryObjectFromReference(reference) as PlanarFace;
                GeometryElement geometryElement = element.get_Geometry(new Options());
                Transform instTransform = null;
                // If there are several instances, the transform of the last GeometryInstance wins.
                // With none, face coordinates are used as they are.
                foreach (GeometryObject geometryObject in geometryElement)
                {
                    GeometryInstance inst = geometryObject as GeometryInstance;
                    if (null != inst)
                    {
                        instTransform = inst.Transform;
                    }
                }

                if (face != null)
                {
                    XYZ normal = ViewRegistry.Faces.GetNormal(face);
                    // The face's normal and origin are in the family's local space, so for an
                    // instance they are moved into model space before the plane is built.
                    XYZ instNormal = (instTransform == null) ? normal : instTransform.OfVector(normal);
                    XYZ instPointOnFace = (instTransform == null) ? face.Origin : instTransform.OfPoint(face.Origin);

                    //fly above the selected face
                    Plane plane = ViewRegistry.Planes.CreateByNormalAndOrigin(instNormal, instPointOnFace);
                    // Creating a SketchPlane changes the document, so it must run inside a
                    // transaction.
                    using (Transaction transaction = new Transaction(doc))
                    {
                        TransactionStatus transactionStatus = transaction.Start("make sketchplane");
                        SketchPlane skp = SketchPlane.Create(doc, plane);
                        try
                        {
                            // Setting the sketch plane on the active view lets PickPoint snap to
                            // the picked face's plane.
                            uiDoc.ActiveView.SketchPlane = skp;
                        }
                        catch (Autodesk.Revit.Exceptions.ArgumentException exception)
                        {
                            TaskDialog.Show("Warning", "The selected face is invalid, please select another. " + exception.Message);
                            LogWriter.LogException(Logger, exception, null, LogLevel.Error);

                            return false;
                        }

                        try
                        {
                            // If the work plane cannot be shown in the current view, the error is
                            // ignored and the pick continues.
                            uiDoc.ActiveView.ShowActiveWorkPlane();
                        }
                        catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                        {
                        }

                        try
                        {
                            newPoint = uiDoc.Selection.PickPoint("select a point in 3D view to determine the position of new family.");
                            // The offset uses instNormal, the model-space normal. The point
                            // moves distanceOfOffest units along the face normal, so a negative
                            // distance moves it behind the face.
                            newPoint = newPoint + distanceOfOffest * instNormal;
                        }
                        catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                        {
                            return false;
                        }
                    }
                }
            }

            return newPoint != null;
        }

        /// <summary>
        /// Gets the id of the phase with the given name.
        /// </summary>
        /// <param name="parameterNameString">Name of the phase.</param>
        /// <param name="doc">A given document.</param>
        /// <returns>The id of the phase, or null if there is none.</returns>
        internal static ElementId FindPhaseId(string parameterNameString, Document doc)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            // The name must match exactly and case-sensitively. If several phases share the name,
            // the first one collected wins.
            List<Element> elements = collector.OfClass(typeof(Phase)).Where(a => a.Name.Equals(parameterNameString)).ToList();
            if (!elements.Any())
            {
                return null;
            }

            return elements.First().Id;
        }

        /// <summary>
        /// Removes all invalid characters from a text.
        /// </summary>
        /// <param name="text">The text to clean.</param>
        /// <returns>The text without invalid characters.</returns>
        public static string RemoveInvalidChars(string text)
        {
            List<char> characters = text.ToList();
            // RemoveAll returns how many characters it removed. When nothing was removed, the
            // original string instance is returned without allocating a new one.
            if (characters.RemoveAll(InvalidCharacters.Contains) != 0)
            {
                return new string(characters.ToArray());
            }

            return text;
        }
    }
}
