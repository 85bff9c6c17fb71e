/*
 * Revit helpers for the add-in: comparing documents, loading a family from a path found by the
 * injected locator, picking a point on a planar face, finding a phase by name, cleaning names and
 * mapping release levels to labels. RevitHelper instances keep the logger and locator for the
 * family and pick methods. The static helpers share only a character set and a label table, both
 * built once from string resources. The picking flow returns cancellation and its handled failures
 * as PickOutcome values rather than throwing.
 */
namespace MaterialConversion
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using Eltador.Localization;

    public class RevitHelper
    {
        public RevitHelper(Logger logger, AddinFileLocator addinFileLocator)
        {
           this.logger = logger;
           this.addinFileLocator = addinFileLocator;
        }
        private readonly Logger logger;

        private readonly AddinFileLocator addinFileLocator;

        /// <summary>
        /// Each character of this resource string becomes a member, and SanitizeName drops any
        /// character found here.
        /// </summary>
        private static readonly HashSet<char> invalidNameChars = new HashSet<char>(StringResources.ReadString(4632));

        /// <summary>
        /// Two nulls count as the same document and exactly one null does not. An invalid document
        /// is never equal, even to itself, because validity is checked before Equals runs.
        /// </summary>
        public static bool AreSameDocument(Document first, Document second)
        {
            if(first == null)
            {
                if (second == null)
                {
                    return true;
                }
            }

            if (first == null || second == null)
            {
                return false;
            }
            if (!first.IsValidObject || !second.IsValidObject)
            {
                return false;
            }
            return first.Equals(second);
        }

        /// <summary>
        /// Resolves familyName to a file path through the locator and loads that file into the
        /// document. If Revit refuses the load, a dialog shows the family and path. Returns false
        /// for a null document or on any exception, which is logged with the name and whatever path
        /// was resolved.
        /// </summary>
        public bool TryLoadFamily(Document document, string familyName)
        {
            // Set before the try block so the catch can log it even if the locator threw before
            // assigning it.
            string familyPath = string.Empty;
            try
            {
                if (document == null)
                {
                    return false;
                }

                if (addinFileLocator.TryGetAddinPath(familyName, out familyPath))
                {
                    if (!document.LoadFamily(familyPath, new FamilyLoadOptions(), out Family family))
                    {
                        TaskDialogResult dialogResult = TaskDialog.Show(
                            StringResources.ReadString(4255),
                            string.Format(Eltador.Localization.Revit.Utils_FamilyLoadError_Body, familyName, familyPath));
                    }
                }
            }
            catch (Exception exception)
            {
                Log2.LogException(logger, exception, string.Format(StringResources.ReadString(4542), familyName, familyPath), LogLevel.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The user first picks a face, which becomes the view's temporary sketch plane, and then
        /// picks a point on that plane. The point is moved offset units along the face normal.
        /// Escape at either pick gives Cancelled. Stairs, a non-planar face, a rejected plane or a
        /// missing element give Failed.
        /// </summary>
        internal PickOutcome PickPlanarPoint(UIDocument uiDocument, float offset)
        {
            Document document = uiDocument.Document;

            XYZ pickedPoint = null;
            Reference faceReference;
            try
            {
                faceReference = uiDocument.Selection.PickObject(ObjectType.Face, Eltador.Localization.Revit.Utils_PickPlanar_HelpText);
                if (faceReference == null)
                {
                    return PickOutcome.Failed();
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return PickOutcome.Cancelled();
            }

            Element element = document.GetElement(faceReference.ElementId);

            // Stairs are refused with a dialog before any geometry is read.
            if (element is Stairs)
            {
                TaskDialogResult stairsDialogResult = TaskDialog.Show(Eltador.Localization.Revit.Utils_PickPlanar_Error_Title, Eltador.Localization.Revit.Utils_PickPlanar_StairsError_Body);
                return PickOutcome.Failed();
            }

            if (element != null)
            {
                PlanarFace face = element.GetGeometryObjectFromReference(faceReference) as PlanarFace;
                GeometryElement geometry = element.get_Geometry(new Options());
                Transform instanceTransform = null;

                // If several geometry instances exist, only the last one's transform is kept and
                // applied to the face normal and origin. With none, the face's own values are
                // used.
                foreach (GeometryObject geometryObject in geometry)
                {
                    GeometryInstance instance = geometryObject as GeometryInstance;

                    if (null != instance)
                    {
                        instanceTransform = instance.Transform;
                    }
                }

                if (face != null)
                {
                    XYZ normal = GeometryHelpers.Faces.GetNormal(face);

                    XYZ transformedNormal = instanceTransform != null ? instanceTransform.OfVector(normal) : normal;

                    XYZ transformedOrigin = instanceTransform != null ? instanceTransform.OfPoint(face.Origin) : face.Origin;

                    Plane plane = GeometryHelpers.Planes.Create(transformedNormal, transformedOrigin);

                    using (Transaction transaction = new Transaction(document))
                    {
                        transaction.Start(Eltador.Localization.Revit.Utils_PickPlanar_SetTempPlane_Body);

                        SketchPlane sketchPlane = SketchPlane.Create(document, plane);

                        try
                        {
                            // The view can reject the plane with an ArgumentException; the message
                            // is shown to the user and the exception is logged.
                            uiDocument.ActiveView.SketchPlane = sketchPlane;
                        }
                        catch (Autodesk.Revit.Exceptions.ArgumentException exception)
                        {
                            TaskDialogResult errorDialogResult = TaskDialog.Show(Eltador.Localization.Revit.Utils_PickPlanar_Error_Title, string.Format(Eltador.Localization.Revit.Utils_PickPlanar_Error_Body, exception.Message));

                            Log2.LogException(logger, exception);
                            return PickOutcome.Failed();
                        }

                        try
                        {
                            // Showing the work plane is only visual, so a view that can't show it
                            // is ignored.
                            uiDocument.ActiveView.ShowActiveWorkPlane();
                        }
                        catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                        {
                        }

                        try
                        {
                            pickedPoint = uiDocument.Selection.PickPoint(Eltador.Localization.Revit.Utils_PickPlanar_PickPoint_HelpText);
                            // Example: with offset 0.5 and normal (0, 0, 1), a point picked at (2,
                            // 3, 4) becomes (2, 3, 4.5).
                            pickedPoint += offset * transformedNormal;
                        }
                        catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                        {
                            return PickOutcome.Cancelled();
                        }
                    }
                }
            }
            if (pickedPoint == null)
            {
                return PickOutcome.Failed();
            }
            return PickOutcome.Success(pickedPoint);
        }

        /// <summary>
        /// Scans every Phase and returns the Id of the first one whose name matches in an ordinal,
        /// case-sensitive comparison, or null if none matches.
        /// </summary>
        internal static ElementId GetPhaseId(string phaseName, Document document)
        {
            FilteredElementCollector collector = new FilteredElementCollector(document);
            FilteredElementCollector phaseCollector = collector.OfClass(typeof(Phase));

            IList<Element> matchingPhases = phaseCollector.Where(phase => phase.Name.Equals(phaseName)).ToList();
            if (!matchingPhases.Any())
            {
                return null;
            }
            return matchingPhases.First().Id;
        }

        public static string SanitizeName(string name)
        {
            List<char> chars = name.ToList();
            chars.RemoveAll(invalidNameChars.Contains);
            // Invalid characters are removed before the replacement, so the replacement text is
            // never filtered.
            return new string(chars.ToArray()).Replace(StringResources.ReadString(4627), StringResources.ReadString(2147)).Trim();
        }
    }

    internal static class LabelLookup
    {
        /// <summary>
        /// Levels not listed here have no entry.
        /// </summary>
        public static readonly Dictionary<RevitReleaseLevel, string> Labels = new Dictionary<RevitReleaseLevel, string>() 
        {
            { RevitReleaseLevel.Version1, StringResources.ReadString(4661)},
            { RevitReleaseLevel.Version2, StringResources.ReadString(551)},
            { RevitReleaseLevel.Version3, StringResources.ReadString(560)},
            { RevitReleaseLevel.Version4, StringResources.ReadString(569)},
            { RevitReleaseLevel.Version5, StringResources.ReadString(569)},
            { RevitReleaseLevel.Version6, StringResources.ReadString(578)},
            { RevitReleaseLevel.Version7, StringResources.ReadString(587)},
            { RevitReleaseLevel.Version8, StringResources.ReadString(596)},
            { RevitReleaseLevel.Version9, StringResources.ReadString(605)},
        };
        /// <summary>
        /// Indexes the table directly, so a level without an entry throws KeyNotFoundException.
        /// </summary>
        internal static string GetLabel(RevitReleaseLevel releaseLevel)
        {
            return Labels[releaseLevel];
        }
    }
}
