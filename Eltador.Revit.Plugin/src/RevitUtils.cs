/*
 * Helpers for plugin code that works with Revit documents: comparing documents, loading families,
 * letting the user pick a face and then a point on it, looking up phases, cleaning element names,
 * and turning export ids into elements in the host or a linked project. Instance methods rely on
 * the injected logger and family path helper, while the static ones share only the
 * forbidden-character set. SetWorkPlaneAndPickPoint creates a sketch plane inside its own
 * transaction, so it has to be called where Revit allows a transaction to be started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI.Selection;
using Eltador.Cad.ExportedWorld;
using Eltador.Localization;
using Eltador.Revit.Plugin.Documents;
using Eltador.Revit.Plugin.RenderingSync;
using Eltador.WorldExport;
using Exception = System.Exception;

namespace Eltador.Revit.Plugin
{
    public class RevitUtils
    {
        #region Private

        /// <summary>
        /// Characters that SanitizeElementName removes. The HashSet&lt;char&gt; constructor takes
        /// the string as a sequence, so each character of the literal becomes one entry.
        /// </summary>
        private static readonly HashSet<char> ForbiddenCharacters = new HashSet<char>("\\:{}[]|;<>?`~%"); 
        private readonly ILogger _logger;
        private readonly IEltadorFamilyPathHelper _familyPathHelper;

        #endregion
        #region Construction

        public RevitUtils(ILogger logger, IEltadorFamilyPathHelper familyPathHelper)
        {
            _logger = logger;
            _familyPathHelper = familyPathHelper;
        }

        #endregion
        #region Public

        /// <summary>
        /// Two nulls count as equal, and exactly one null counts as different. A document that is
        /// no longer a valid object is never equal to anything, not even itself, so Equals is only
        /// ever called on live documents.
        /// </summary>
        public static bool AreEqual(Document d1, Document d2)
        {
            if ((d1 == null) && (d2 == null))
            {
                return true;
            }
            else if ((d1 == null) || (d2 == null))
            {
                return false;
            }

            if ((!d1.IsValidObject) || (!d2.IsValidObject))
            {
                return false;
            }

            return d1.Equals(d2);
        }

        /// <summary>
        /// Returns false only for a null document or an exception. If the helper finds no path, the
        /// method returns true without loading anything. If Revit refuses the load, it shows a
        /// dialog and still returns true.
        /// </summary>
        public bool LoadFamily(Document document, String familyFileName)
        {
            // Declared outside the try so the catch can put the resolved path into the log
            // message. It stays empty if the failure happens before the lookup fills it in.
            string familyFilePath = string.Empty;
            try
            {
                if (document == null)
                {
                    return false;
                }

                if (_familyPathHelper.TryGetEltadorFamilyFilePath(familyFileName, out familyFilePath))
                {
                    Family family;
                    // A false result from Revit leads only to a dialog naming the file and path.
                    // It does not change the method's return value.
                    if (!document.LoadFamily(familyFilePath, new OverwriteLoadOptions(), out family))
                    {
                        Autodesk.Revit.UI.TaskDialog.Show("Eltador", string.Format(Eltador.Localization.Revit.Utils_FamilyLoadError_Body, familyFileName, familyFilePath));
                    }
                }

            }
            catch (Exception e)
            {
                _logger.LogException(e, $"Failed to load Revit Family '{familyFileName}' from '{familyFilePath}'.");
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Sets the active work plane to the selected plane or face and waits until the selection of the point on the plane or face is succesfully completed.
        /// </summary>
        /// <param name="uiDoc">An Autodesk.Revit.UI.UIDocument object representing the active Revit document.</param>
        /// <param name="pointOffset">Z offset.</param>
        /// <returns>Returns the pickresult with the information if the operation was succesfull or why not.</returns>
        internal PickPointResult SetWorkPlaneAndPickPoint(Autodesk.Revit.UI.UIDocument uiDoc, float pointOffset)
        {
            // Steps: pick a face, reject stairs, read the planar face and any instance transform,
            // build a plane in model coordinates, make it the view's sketch plane, pick a point on
            // it, then offset that point.
            Document document = uiDoc.Document;
            XYZ pickPoint = null;
            Reference reference;
            try
            {
                // Pressing Escape during the pick throws OperationCanceledException. That case
                // maps to a canceled result, which callers can tell apart from a failed one.
                reference = uiDoc.Selection.PickObject(ObjectType.Face, Eltador.Localization.Revit.Utils_PickPlanar_HelpText);
                //if the user takes to long 
                if (reference == null)
                {
                    return PickPointResult.CreateFailedResult();
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException e)
            {
                return PickPointResult.CreateCanceledResult();
            }

            // Scenario -  https://forums.autodesk.com/t5/revit-api-forum/failed-to-evaluate-reference-to-element/m-p/9813832#M45245
            var pickedElement = document.GetElement(reference.ElementId);
            // Stairs are turned away with a dialog before their face reference is resolved to
            // geometry.
            if (pickedElement is Stairs)
            {
                Autodesk.Revit.UI.TaskDialog.Show(Eltador.Localization.Revit.Utils_PickPlanar_Error_Title, Eltador.Localization.Revit.Utils_PickPlanar_StairsError_Body);
                return PickPointResult.CreateFailedResult();
            }

            // If the element is null, every later step is skipped and pickPoint stays null, so the
            // method returns a failed result.
            Element element = document.GetElement(reference);

            if (element != null)
            {
                // The cast gives null when the picked face is not planar. No plane is set in that
                // case, and the result is failed.
                PlanarFace face = element.GetGeometryObjectFromReference(reference) as PlanarFace;

                GeometryElement geoElem = element.get_Geometry(new Options());
                Transform transform = null;
                // Keeps the transform of the last GeometryInstance in the element's geometry. When
                // there is one, the face normal and origin below are mapped through it; otherwise
                // they are used as they are.
                foreach (GeometryObject go in geoElem)
                {
                    GeometryInstance inst = go as GeometryInstance;
                    if (null != inst)
                    {
                        transform = inst.Transform;
                    }
                }

                if (face != null)
                {
					XYZ normal = RevitMultiVersion.GetFaceNormal(face);
                    XYZ rotatedNormal = transform != null ? transform.OfVector(normal) : normal;

                    XYZ origin = transform != null ? transform.OfPoint(face.Origin) : face.Origin;

					// The plane passes through the mapped origin and is perpendicular to the
					// mapped normal, so it lies on the face as placed in the model.
					Plane plane = RevitMultiVersion.CreatePlaneByNormalAndOrigin(rotatedNormal, origin);
                    using (Transaction trans = new Transaction(document))
                    {
                        // SketchPlane.Create changes the document, so it needs the transaction
                        // started here.
                        trans.Start(Eltador.Localization.Revit.Utils_PickPlanar_SetTempPlane_Body);
                        SketchPlane sketch = SketchPlane.Create(document, plane);
                        try
                        {
                            // Revit rejects some plane and view combinations with an
                            // ArgumentException. The user sees the message, it is logged, and the
                            // method returns a failed result.
                            uiDoc.ActiveView.SketchPlane = sketch;

                        }
                        catch (Autodesk.Revit.Exceptions.ArgumentException ex)
                        {
                            Autodesk.Revit.UI.TaskDialog.Show(Eltador.Localization.Revit.Utils_PickPlanar_Error_Title, string.Format(Eltador.Localization.Revit.Utils_PickPlanar_Error_Body, ex.Message));
                            _logger.LogException(ex);
                            return PickPointResult.CreateFailedResult();
                        }
                        // This step should disappear in Revit 2016
                        // ActiveWorkPlane property could no be set with an active 3D view;
                        try
                        {
                            // An InvalidOperationException here is ignored on purpose, so that the
                            // point pick still runs.
                            uiDoc.ActiveView.ShowActiveWorkPlane();
                        }
                        catch(Autodesk.Revit.Exceptions.InvalidOperationException ex)
                        {
                        }

						try
                        {
							// The point is picked on the work plane that was just assigned to the
							// active view.
							pickPoint = uiDoc.Selection.PickPoint(Eltador.Localization.Revit.Utils_PickPlanar_PickPoint_HelpText);
                            // The offset moves along the face normal in model coordinates
                            // (rotatedNormal). Example: with an offset of 0.5 and a normal of
                            // (0,0,1), a picked point at z=3 becomes z=3.5.
                            pickPoint = pickPoint + pointOffset * rotatedNormal;

						}
                        catch (Autodesk.Revit.Exceptions.OperationCanceledException e)
                        {
                            // Returning from inside the using block still disposes the
                            // transaction.
                            return PickPointResult.CreateCanceledResult();
                        }
                    }
                }
            }
            //If at some point the user cancels the pickpoint, check for npulls.
            return pickPoint == null ? PickPointResult.CreateFailedResult() : PickPointResult.CreateSuccessfulResult(pickPoint);

        }

        #region Utils

        /// <summary>
        /// Compares phase names with string.Equals, which is case-sensitive. Returns the id of the
        /// first matching Phase, or null if none matches.
        /// </summary>
        internal static ElementId GetPhaseId(string phaseName, Document doc)
        {
            FilteredElementCollector filteredPhases = new FilteredElementCollector(doc);
            filteredPhases.OfClass(typeof(Phase));

            List<Element> wantedPhase = filteredPhases.Where(phase => phase.Name.Equals(phaseName)).ToList();

            return !wantedPhase.Any() ? null : wantedPhase.First().Id;
        }

        /// <summary>
        /// Removes forbidden characters, replaces double spaces in one pass, then trims. Example:
        /// "Wall: A  [1]" loses ':', '[' and ']' to give "Wall A  1", and the double space then
        /// becomes one, giving "Wall A 1". Because Replace runs only once, three spaces in a row
        /// become two.
        /// </summary>
        public static string SanitizeElementName(string name)
        {
            var chars = name.ToList();
            chars.RemoveAll(ch => ForbiddenCharacters.Contains(ch));
            return new string(chars.ToArray()).Replace("  ", " ").Trim();
        }

        #endregion
        #region Key building	

        /// <summary>
        /// Get the ID of the transparency/denoise/alwaysrelevant key component assigned to the tree root of an entity path. 
        /// </summary>
        /// <param name="entityPath">The current entity path to get the ID from.</param>
        /// <returns>The first parent id of this entity path that is actually an element id. (Skips EntityPath.DirectionalLightInstance) </returns>
        public static ExportId FindIdOfElement(EntityPath entityPath)
        {
            // Get the first parent path node that actually has an element id.
            // Due to the make / no make / transparet keys feature, we can get intermediate paths
            // that do not have an id, when recursively visiting the child paths.
            while (entityPath != null)
            {
                // Walks up toward the root until a node's id wraps an element in either the host
                // or a linked project.
                ExportId id = entityPath.InstanceId;
                object elementId = id.Id;
                if (elementId is ElementId || elementId is ElementIdInLinkedProject)
                {
                    break;
                }

                // If the root is passed without a match, entityPath becomes null and the method
                // returns default(ExportId).
                entityPath = entityPath.Parent;
            }

            // get the actual id we need
            return entityPath == null ? default(ExportId) : entityPath.InstanceId;
        }

        /// <summary>
        /// Host ids are looked up directly in the given document. Linked ids go through three
        /// steps: the link instance in the host, then its loaded link document, then the element
        /// inside that document. Each step that finds nothing returns false with a null element.
        /// </summary>
        public bool TryGetElement(Document document, ExportId elementIdOrElementIdInLinkedProject, out Element element)
        {
            try
            {
                var id = elementIdOrElementIdInLinkedProject.Id;

                if (id is ElementId elementIdInMainProject)
                {
                    element = document.GetElement(elementIdInMainProject);
                    return element != null;
                }

                if (id is ElementIdInLinkedProject elementIdInLinkedProject)
                {
                    // The cast gives null both when the id is missing and when it names something
                    // other than a link instance.
                    var revitLinkInstance = document.GetElement(elementIdInLinkedProject.LinkedProjectId) as RevitLinkInstance;

                    if (revitLinkInstance == null)
                    {
                        element = null;
                        return false;
                    }

                    var linkedDocument = revitLinkInstance.GetLinkDocument();
                    // GetLinkDocument gives null when the linked file is not loaded, so its
                    // elements cannot be reached.
                    if (linkedDocument == null)
                    {
                        element = null;
                        return false;
                    }

                    element = linkedDocument.GetElement(elementIdInLinkedProject.ElementId);
                    return element != null;
                }

                // Any other id type throws ArgumentException. The catch below handles only
                // InternalException, so this exception reaches the caller.
                throw new System.ArgumentException($"{nameof(ExportId)}.{nameof(ExportId.Id)} has an invalid type ({id.GetType()}).");
            }
            catch (InternalException e)
            {
                // Only Revit's InternalException is logged and turned into a false result. Every
                // other exception propagates.
                _logger.LogException(e);
                element = null;
                return false;
            }
        }

        /// <summary>
        /// Reads the type through ELEM_TYPE_PARAM. Returns false when the parameter is missing, is
        /// not stored as an element id, or points to something that is not an ElementType.
        /// </summary>
        public static bool TryGetElementType(Element element, out ElementType elementType)
        {
            Parameter parameter = element.get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM);
            if (parameter != null && parameter.StorageType == StorageType.ElementId)
            {
                var type = element.Document.GetElement(parameter.AsElementId()) as ElementType;
                if (type != null)
                {
                    elementType = type;
                    return true;
                }
            }

            elementType = null;
            return false;
        }

        #endregion
    }
}
