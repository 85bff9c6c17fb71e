/*
 * Collects Revit helper routines used across the plugin. They compare documents, load families
 * located through the family path helper and let the user pick a face and then a point on it. They
 * also look up phases, element types and the elements behind export identifiers, and clean element
 * names. Instance methods of RevitUtils share the injected logger and path helper, while the
 * static ones stand alone. RevitVersionMap turns a RevitVersion into a year string, and
 * RevitVersionInformation detects the running API level by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Remote;
using Eltador.Revit.Plugin.RenderingSync;
using Eltador.WorldExport;
using static Eltador.Localization.Revit;
using OperationCanceledException = Autodesk.Revit.Exceptions.OperationCanceledException;

namespace Eltador.Revit.Plugin
{
    public class RevitUtils
    {
        private readonly ILogger _logger;
        private readonly IEltadorFamilyPathHelper _familyPathHelper;

        /// <summary>
        /// Lists the characters that SanitizeElementName removes; the verbatim string becomes one
        /// set entry per character.
        /// </summary>
        private static readonly HashSet<char> ForbiddenCharacters = new HashSet<char>(@"\:{}[]|;<>?`~%");

        public RevitUtils(ILogger logger, IEltadorFamilyPathHelper familyPathHelper)
        {
            _logger = logger;
            _familyPathHelper = familyPathHelper;
        }

        /// <summary>
        /// Two nulls count as equal and a single null as unequal. Validity is checked before
        /// Equals, so a document that is no longer valid is reported as unequal instead of being
        /// used.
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
        /// Returns false only when the document is null or an exception is thrown. When the family
        /// file cannot be located it returns true without doing anything. When Revit refuses the
        /// load it shows a dialog and still returns true.
        /// </summary>
        public bool LoadFamily(Document document, string familyFileName)
        {
            // Initialised so the log message in the catch block has a value even if the path
            // lookup never ran.
            string familyPath = string.Empty;
            try
            {
                if (document == null)
                {
                    return false;
                }

                if (_familyPathHelper.TryGetEltadorFamilyFilePath(familyFileName, out familyPath))
                {
                    // OverwriteLoadOptions is passed for the case where the family already exists
                    // in the document; the loaded Family object itself is discarded.
                    if (!document.LoadFamily(familyPath, new OverwriteLoadOptions(), out _))
                    {
                        TaskDialog.Show("Eltador", string.Format(Utils_FamilyLoadError_Body, familyFileName, familyPath));
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.LogException(exc, "Failed to load Revit Family '" + familyFileName + "' from '" + familyPath + "'.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs a two-stage interactive pick. First the user selects a face; a temporary sketch
        /// plane is built on it and made the active work plane. Then the user picks a point on that
        /// plane, and the point is moved off the plane by pointOffset along its normal. Escape at
        /// either stage gives a canceled result. Stairs, a non-planar face, a missing element or a
        /// rejected sketch plane give a failed result.
        /// </summary>
        internal PickPointResult SetWorkPlaneAndPickPoint(UIDocument uiDoc, float pointOffset)
        {
            var doc = uiDoc.Document;
            XYZ result = null;

            Reference pickPlanarReference;
            try
            {
                pickPlanarReference = uiDoc.Selection.PickObject(ObjectType.Face, Utils_PickPlanar_HelpText);
                if (pickPlanarReference == null)
                {
                    return PickPointResult.CreateFailedResult();
                }
            }
            catch (OperationCanceledException)
            {
                return PickPointResult.CreateCanceledResult();
            }

            var element = doc.GetElement(pickPlanarReference.ElementId);
            // Stairs are rejected before any geometry work, with a dialog explaining the refusal.
            if (element is Stairs)
            {
                TaskDialog.Show(Utils_PickPlanar_Error_Title, Utils_PickPlanar_StairsError_Body);
                return PickPointResult.CreateFailedResult();
            }

            if (element != null)
            {
                var planarFace = element.GetGeometryObjectFromReference(pickPlanarReference) as PlanarFace;
                // Uses default Options. The loop below keeps the transform of the last
                // GeometryInstance it finds, or null when the geometry contains none.
                var geometryElement = element.get_Geometry(new Options());

                Transform transform = null;
                foreach (var geometryObject in geometryElement)
                {
                    var instance = geometryObject as GeometryInstance;
                    if (null != instance)
                    {
                        transform = instance.Transform;
                    }
                }

                // A non-planar face leaves result null, which falls through to the failed result
                // at the end.
                if (planarFace != null)
                {
                    var normal = RevitMultiVersion.GetFaceNormal(planarFace);
                    // When a transform was found, the face normal and origin are mapped through it
                    // so the plane is built in model coordinates; otherwise they are used
                    // unchanged.
                    var tempPlaneNormal = transform != null ? transform.OfVector(normal) : normal;
                    var tempPlaneOrigin = transform != null ? transform.OfPoint(planarFace.Origin) : planarFace.Origin;

                    var tempPlane = RevitMultiVersion.CreatePlaneByNormalAndOrigin(tempPlaneNormal, tempPlaneOrigin);

                    // The transaction is never committed. Disposing a started Revit transaction
                    // rolls it back, so the temporary sketch plane and the work-plane change are
                    // undone once the pick finishes, fails or is canceled.
                    using (var pickPointTransaction = new Transaction(doc))
                    {
                        pickPointTransaction.Start(Utils_PickPlanar_SetTempPlane_Body);

                        var tempSketchPlane = SketchPlane.Create(doc, tempPlane);
                        try
                        {
                            // The view can reject the plane as its work plane. In that case the
                            // error is shown, logged and returned as a failed result.
                            uiDoc.ActiveView.SketchPlane = tempSketchPlane;
                        }
                        catch (Autodesk.Revit.Exceptions.ArgumentException ex)
                        {
                            TaskDialog.Show(Utils_PickPlanar_Error_Title, string.Format(Utils_PickPlanar_Error_Body, ex.Message));
                            _logger.LogException(ex);
                            return PickPointResult.CreateFailedResult();
                        }

                        try
                        {
                            // A failure to display the work plane is ignored, and point picking
                            // still proceeds.
                            uiDoc.ActiveView.ShowActiveWorkPlane();
                        }
                        catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                        {
                        }

                        try
                        {
                            result = uiDoc.Selection.PickPoint(Utils_PickPlanar_PickPoint_HelpText);

                            // This uses the model-space normal. Example: with pointOffset 0.5
                            // and normal (0,0,1), a picked point at z=3 becomes z=3.5.
                            result += (pointOffset) * tempPlaneNormal;
                        }
                        catch (OperationCanceledException)
                        {
                            return PickPointResult.CreateCanceledResult();
                        }
                    }
                }
            }

            if (result == null)
            {
                return PickPointResult.CreateFailedResult();
            }
            return PickPointResult.CreateSuccessfulResult(result);
        }

        /// <summary>
        /// Matches the phase name exactly and case-sensitively. Returns the first match when
        /// several phases share a name, and null when none matches.
        /// </summary>
        internal static ElementId GetPhaseId(string phaseName, Document doc)
        {
            var phasesCollector = new FilteredElementCollector(doc);
            phasesCollector.OfClass(typeof(Phase));

            var wantedPhase = phasesCollector.Where(phase => phase.Name.Equals(phaseName)).ToList();

            if (!wantedPhase.Any())
            {
                return null;
            }
            return wantedPhase.First().Id;
        }

        /// <summary>
        /// Removes every forbidden character, replaces double spaces with single ones and trims.
        /// For example, "Wall [A]  x " becomes "Wall A  x " after removal, "Wall A x " after the
        /// replace and "Wall A x" after trimming. Replace makes a single pass, so three spaces
        /// become two. A null name throws from ToList.
        /// </summary>
        public static string SanitizeElementName(string name)
        {
            var characters = name.ToList();
            characters.RemoveAll(ForbiddenCharacters.Contains);

            return new string(characters.ToArray()).Replace("  ", " ").Trim();
        }

        /// <summary>
        /// Walks up through Parent links until it reaches an entry whose id is a Revit element id,
        /// in either the host or a linked project. If no such entry exists the walk ends at null
        /// and an empty ExportId is returned.
        /// </summary>
        public static ExportId FindIdOfElement(EntityPath entityPath)
        {
            while (entityPath != null &&
                   (entityPath.InstanceId.Id is not ElementId &&
                    entityPath.InstanceId.Id is not ElementIdInLinkedProject))
            {
                entityPath = entityPath.Parent;
            }


            return entityPath?.InstanceId ?? new ExportId();
        }

        /// <summary>
        /// Host ids are resolved directly in the document. Linked ids first resolve the link
        /// instance in the host and then the element in that link's document. A missing link
        /// instance or a null link document yields a false return. A Revit InternalException is
        /// logged and treated as not found. The ArgumentException for an unknown id type is not
        /// caught here and reaches the caller.
        /// </summary>
        public bool TryGetElement(Document document, ExportId elementIdOrElementIdInLinkedProject, out Element element)
        {
            try
            {
                switch (elementIdOrElementIdInLinkedProject.Id)
                {
                    case ElementId elementIdInMainProject:
                        element = document.GetElement(elementIdInMainProject);
                        break;
                    case ElementIdInLinkedProject elementIdInLinkedProject:
                        if (!(document.GetElement(elementIdInLinkedProject.LinkedProjectId) is RevitLinkInstance
                                linkInstance))
                        {
                            element = null;
                            break;
                        }

                        element = linkInstance.GetLinkDocument()?.GetElement(elementIdInLinkedProject.ElementId);
                        break;
                    default:
                        throw new System.ArgumentException(
                            $"ExportId.Id has an invalid type ({elementIdOrElementIdInLinkedProject.Id.GetType()}).");
                }
            }
            catch (InternalException ie)
            {
                _logger.LogException(ie);
                element = null;
            }

            return element != null;
        }

        /// <summary>
        /// Reads the type id through a built-in parameter. Succeeds only when the parameter exists,
        /// stores an ElementId, and that id resolves to an ElementType in the element's own
        /// document.
        /// </summary>
        public static bool TryGetElementType(Element element, out ElementType elementType)
        {
            var typeIdParameter = element.get_Parameter((BuiltInParameter)(-1002052)); //BuiltInParameter.SYMBOL_ID_PARAM
            if (typeIdParameter != null && typeIdParameter.StorageType == StorageType.ElementId &&
                element.Document.GetElement(typeIdParameter.AsElementId()) is ElementType type)
            {
                elementType = type;
                return true;
            }

            elementType = null;
            return false;
        }
    }

    internal static class RevitVersionMap
    {
        /// <summary>
        /// Both 2017 entries map to "2017", so the resulting string does not tell them apart.
        /// </summary>
        public static readonly Dictionary<RevitVersion, string> VersionStrings = new Dictionary<RevitVersion, string>
        {
            { RevitVersion.REVIT2014, "2014" },
            { RevitVersion.REVIT2015, "2015" },
            { RevitVersion.REVIT2016, "2016" },
            { RevitVersion.REVIT2017, "2017" },
            { RevitVersion.REVIT2017_1, "2017" },
            { RevitVersion.REVIT2018, "2018" },
            { RevitVersion.REVIT2019, "2019" },
            { RevitVersion.REVIT2020, "2020" },
            { RevitVersion.REVIT2021, "2021" },
            { RevitVersion.REVIT2022, "2022" },
            { RevitVersion.REVIT2023, "2023" },
            { RevitVersion.REVIT2024, "2024" },
            { RevitVersion.REVIT2025, "2025" },
            { RevitVersion.REVIT2026, "2026" }
        };

        internal static string GetRevitVersionAsString(RevitVersion revitVersion)
        {
            // The indexer throws KeyNotFoundException for any RevitVersion not listed above.
            return VersionStrings[revitVersion];
        }
    }

    public class RevitVersionInformation : IRevitVersionInformation
    {
        public RevitVersionInformation()
        {
            // The version is detected once per instance, at construction, and never changes
            // afterwards.
            RevitVersion = GetRevitVersion();
        }

        public RevitVersion RevitVersion { get; }

        /// <summary>
        /// Detects the version by reflection. If Ellipse exposes a public method named CreateCurve,
        /// the API is treated as REVIT2017_1; otherwise it is treated as REVIT2017. No other
        /// versions come from here.
        /// </summary>
        private static RevitVersion GetRevitVersion()
        {
            if (typeof(Ellipse).GetMethod("CreateCurve") != null)
            {
                return RevitVersion.REVIT2017_1;
            }
            return RevitVersion.REVIT2017;
        }
    }
}
