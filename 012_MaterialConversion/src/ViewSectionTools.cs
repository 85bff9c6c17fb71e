/*
 * Finds and builds Revit 3D views, and computes which elements of a view or a linked document lie
 * on a section box boundary or near visible elements. Section box queries map the box into the
 * target document's coordinates with a caller-supplied transform. They then check whether the
 * result is axis-aligned. An aligned box becomes a bounding-box filter. A rotated one becomes a
 * set of thin solids, one per face. Camera-based view creation converts scene-space position and
 * orientation back into Revit space before creating a perspective or isometric view.
 */
using Autodesk.Revit.DB;
using Eltador.Core;
using Eltador.Localization;
using GlmSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using Outline = Autodesk.Revit.DB.Outline;
using Transform = Autodesk.Revit.DB.Transform;
using View = Autodesk.Revit.DB.View;
using View3D = Autodesk.Revit.DB.View3D;

namespace MaterialConversion
{
    internal static class ViewSectionTools
    {
        /// <summary>
        /// The six signed unit axes; a transform counts as axis-aligned when each of its basis
        /// vectors nearly equals one of these.
        /// </summary>
        private static readonly XYZ[] Directions = new[]
        {
            XYZ.BasisX, -XYZ.BasisX,
            XYZ.BasisY, -XYZ.BasisY,
            XYZ.BasisZ, -XYZ.BasisZ,
        };

        public static View3D[] GetThreeDViews(Document doc)
        {
            // The cast cannot fail because IsPrintable3DView only accepts View3D instances.
            return GetAllViews(doc)
                .Where(IsPrintable3DView)
                .Cast<View3D>()
                .ToArray();
        }

        public static IEnumerable<View> GetAllViews(Document doc)
        {
            return new FilteredElementCollector(doc)
                .OfClass(typeof(View))
                .Cast<View>();
        }

        internal static bool IsPrintable3DView(View view)
        {
            return view is View3D v3d
                   && v3d.IsValidObject
                   && v3d.CanBePrinted
                   && !v3d.IsTemplate
                   && v3d.ViewType == ViewType.ThreeD;
        }

        internal static bool IsLegacyView(View view, IRevitVersionInfo appContext)
        {
            // From Revit 2019 on, no view counts as legacy; before that, schedules, 3D templates
            // and perspective 3D views do.
            if (appContext.RevitVersion >= EltadorRevitVersion.Revit2019)
            {
                return false;
            }

            if (view is ViewSchedule)
            {
                return true;
            }

            if (view is View3D v3d)
            {
                if (view.IsTemplate)
                {
                    return true;
                }

                return v3d.IsPerspective;
            }
            return false;
        }

        public static HashSet<ElementId> GetElementsInSectionBox(
            View3D view3d, Document targetDoc, Transform trafo, Logger logger)
        {
            if (!view3d.IsSectionBoxActive)
            {
                return new HashSet<ElementId>();
            }

            BoundingBoxXYZ sectionBox = view3d.GetSectionBox();

            // Composes the inverse of trafo with the box's own transform, so box-local coordinates
            // map straight into targetDoc coordinates.
            Transform relativeTransform = trafo.Inverse.Multiply(sectionBox.Transform);

            ElementFilter filter = CreateSectionBoxFilter(sectionBox, relativeTransform, logger);
            // A linked document has no element for this view, so its collector spans the whole
            // document instead of being scoped to view3d.
            FilteredElementCollector elementCollector =
                targetDoc.IsLinked ?
                    new FilteredElementCollector(targetDoc) :
                    new FilteredElementCollector(targetDoc, view3d.Id);
            // The filter keeps elements that cross the box boundary, not everything inside it.
            FilteredElementCollector outsideFilteredCollector = elementCollector.WherePasses(filter);
            return new HashSet<ElementId>(outsideFilteredCollector.ToElementIds());
        }

        public static HashSet<ElementId> GetVisibleElementIds(View3D view3d, Document targetDoc)
        {
            FilteredElementCollector sourceElementCollector;
          
            if(targetDoc.IsLinked)
            {
                sourceElementCollector = new FilteredElementCollector(targetDoc);
            }
            else
            {
                sourceElementCollector = new FilteredElementCollector(targetDoc, view3d.Id);
            }

            FilteredElementCollector targetElementCollector = CollectorFilters.GetElementCollectorFiltered(sourceElementCollector);
            ICollection<ElementId> visibleElementIds = sourceElementCollector.ToElementIds();
            // Returning early here also means BuildBoundingBoxFilter is never called with an empty
            // id list, so its OR filter always has members.
            if (visibleElementIds.Count == 0)
            {
                return new HashSet<ElementId>();
            }
           
            
            FilteredElementCollector viewElementCollector;
            if (!targetDoc.IsLinked)
            {
                viewElementCollector  = new FilteredElementCollector(targetDoc, view3d.Id);
            }
            else
            {
                viewElementCollector =  new FilteredElementCollector(targetDoc) ;
            }

            ElementFilter filter = BuildBoundingBoxFilter(targetDoc, view3d, visibleElementIds);

            // Revit collector filter methods apply to the collector they are called on, so
            // viewElementCollector itself ends up limited to family instances that pass the
            // filter.
            FilteredElementCollector outsideFilteredCollector =
                viewElementCollector
                   .OfClass(typeof(FamilyInstance))
                   .WherePasses(filter); 
           
            return new HashSet<ElementId>(viewElementCollector.ToElementIds());
        }

        public static ElementFilter BuildBoundingBoxFilter(
            Document targetDoc, View3D view3d, ICollection<ElementId> visibleElementIds)
        {
            var filters = new List<ElementFilter>();
            // Each visible element contributes one intersects filter; the OR combination matches
            // anything touching any of these boxes.
            foreach (ElementId visibleElementId in visibleElementIds)
            {
                BoundingBoxXYZ elementBoundingBox = targetDoc.GetElement(visibleElementId).get_BoundingBox(view3d);
                Outline outline = GeometryUtils.ComputeInverseTransformedOutline(elementBoundingBox, elementBoundingBox.Transform);
                // Each outline grows by 0.02 on every side: a box from (0,0,0) to (1,1,1) becomes
                // (-0.02,-0.02,-0.02) to (1.02,1.02,1.02). Elements that merely touch therefore
                // still count.
                const double increase = 0.020;
                outline.MinimumPoint -= new XYZ(increase, increase, increase);
                outline.MaximumPoint += new XYZ(increase, increase, increase);
                var intersects = new BoundingBoxIntersectsFilter(outline);
                filters.Add(intersects);
            }
            var outsideFilter = new LogicalOrFilter(filters);
            return outsideFilter;
        }

        /// <summary>
        /// The out value is null whenever false is returned, including when no section box is
        /// active.
        /// </summary>
        public static bool TryGetAxisAlignedSectionBox(View3D view3d, out BoundingBoxXYZ? boundingBoxXYZ)
        {
            if (!view3d.IsSectionBoxActive)
            {
                boundingBoxXYZ = null;
                return false;
            }
            BoundingBoxXYZ sectionBox = view3d.GetSectionBox();

            if (sectionBox == null || IsAxisAligned(sectionBox.Transform))
            {
                boundingBoxXYZ = null;
                return false;
            }

            boundingBoxXYZ = sectionBox;
            return true;
        }

        /// <summary>
        /// Example: a 90° turn about Z gives BasisX = (0,1,0), which matches BasisY, so it is
        /// aligned. A 45° turn gives (0.707,0.707,0), which matches no axis, so it is not.
        /// </summary>
        public static bool IsAxisAligned(Transform transform)
        {
            var toTest = new[]
            {
                transform.BasisX, transform.BasisY, transform.BasisZ
            };

            foreach (XYZ basis in toTest)
            {
                if (!Directions.Any(basis.IsAlmostEqualTo))
                {
                    return false;
                }
            }
            return true;
        }

        static ElementFilter CreateSectionBoxFilter(
            BoundingBoxXYZ sectionbbox, Transform relativeTransform,
            Logger logger)
        {
            // When the relative transform only swaps or flips axes, the transformed box is still
            // an axis-aligned outline, so cheap bounding-box filters are exact enough.
            if (IsAxisAligned(relativeTransform))
            {
                Outline outline = GeometryUtils.ComputeInverseTransformedOutline(sectionbbox, relativeTransform);

                // use bounding box filter for rotation-only transform
                var boundingBoxIntersectsFilter = new BoundingBoxIntersectsFilter(outline);
                // The inverted inside filter rejects elements wholly inside the outline. ANDed
                // with the intersects filter, only elements straddling the boundary remain.
                var boundingBoxIsInsideFilter = new BoundingBoxIsInsideFilter(outline, inverted: true);
                // check for elements which intersect and are not included inside
                return new LogicalAndFilter(
                    boundingBoxIntersectsFilter,
                    boundingBoxIsInsideFilter);
            }
            else
            {
                // The warning records the box extents and the full relative transform before the
                // slower solid-based path is used.
                Log2.Warning(logger, string.Format(EltadorLocalizationResource.SectionBoxCalculationError,
                    sectionbbox.Min, sectionbbox.Max, relativeTransform.BasisX, relativeTransform.BasisY, relativeTransform.BasisZ, relativeTransform.Origin));
                    
                // The OR of per-face intersection filters matches elements touching any face slab.
                // The thickness 1e-5 is in Revit internal length units.
                return new LogicalOrFilter(CreateSectionBoxFilterSolidBased(
                        sectionbbox, relativeTransform, 1e-5)
                    .ToList()
                    .Select(solid => new ElementIntersectsSolidFilter(solid))
                    .ToList<ElementFilter>());
            }
        }

        private static IEnumerable<Solid> CreateSectionBoxFilterSolidBased(
            BoundingBoxXYZ input, Transform relativeTransform, double thickness)
        {
            // Corner index bits select Max over Min: bit 0 for X, bit 1 for Y, bit 2 for Z. For
            // example, index 5 (binary 101) is (Max.X, Min.Y, Max.Z).
            XYZ[] points = new[]
            {
                new XYZ(input.Min.X, input.Min.Y, input.Min.Z),
                new XYZ(input.Max.X, input.Min.Y, input.Min.Z),
                new XYZ(input.Min.X, input.Max.Y, input.Min.Z),
                new XYZ(input.Max.X, input.Max.Y, input.Min.Z),
                new XYZ(input.Min.X, input.Min.Y, input.Max.Z),
                new XYZ(input.Max.X, input.Min.Y, input.Max.Z),
                new XYZ(input.Min.X, input.Max.Y, input.Max.Z),
                new XYZ(input.Max.X, input.Max.Y, input.Max.Z),

            };
            // Corners are moved into targetDoc space with the same transform used for the
            // extrusion directions below.
            points = Array.ConvertAll(points, relativeTransform.OfPoint);

            // Each face lists its four corners in loop order. Face {0,2,6,4} shares Min.X and is
            // paired with +X, so its extrusion points into the box; {1,3,7,5} shares Max.X and is
            // paired with -X.
            DirectionIndexPair<XYZ, int[]>[] faceDefinition = new[]
            {
                new DirectionIndexPair<XYZ, int[]>(XYZ.BasisX, new[] { 0, 2, 6, 4 }), new DirectionIndexPair<XYZ, int[]>(-XYZ.BasisX, new[] { 1, 3, 7, 5 }),
                new DirectionIndexPair<XYZ, int[]>(XYZ.BasisY, new[] { 0, 1, 5, 4 }), new DirectionIndexPair<XYZ, int[]>(-XYZ.BasisY, new[] { 2, 3, 7, 6 }),
                new DirectionIndexPair<XYZ, int[]>(XYZ.BasisZ, new[] { 0, 1, 3, 2 }), new DirectionIndexPair<XYZ, int[]>(-XYZ.BasisZ, new[] { 4, 5, 7, 6 }),
            };

            foreach (DirectionIndexPair<XYZ, int[]> face in faceDefinition)
            {
                CurveLoop loop =
                    CurveLoop.Create(
                        Enumerable
                            .Range(0, 4)
                            .Select(i => Line.CreateBound(points[face.Indices[i]], points[face.Indices[(i + 1) % 4]]))
                            .ToList<Curve>());
                List<CurveLoop> loops = new List<CurveLoop> { loop };
                // The face direction is rotated by the relative transform so the slab stays
                // perpendicular to the transformed face.
                var relativeDirection = relativeTransform.OfVector(face.Direction);
                Solid solid = GeometryCreationUtilities.CreateExtrusionGeometry(loops, relativeDirection, thickness);

                yield return solid;
            }
        }

        public static View3D? CreateViewFromCamera(CameraApiSource camApi, Document doc)
        {
            // The API scope is held until the method returns, covering the camera reads below.
            using var lck = camApi.BeginApiScope();

            if (!lck.TryGetCameraApi(out CameraApi camHandle))
                return null;

            var nCam   = camHandle.GetCamera(out CameraTypes.CameraParams camParams);
            // The position is extended with w = 1 so the inverse world transformation applies its
            // translation as well as its rotation.
            var eyePos = SceneExporter.InverseWorldTransformation * new dvec4((dvec3)camParams.Position, 1.0);
            var scEye  = new XYZ(eyePos.x, eyePos.y, eyePos.z);
            // Multiplying by the transposed world rotation undoes it, since a rotation matrix's
            // transpose is its inverse.
            var scCamOrientation = AngleConverter.Multiply((dquat)camParams.Orientation, SceneExporter.WorldRotation.Transposed);
            var camNormMat = scCamOrientation.ToMat3;
            // Column 1 of the orientation matrix is used as the up vector and column 2 as the
            // forward direction for the Revit view orientation.
            var xScUp = new XYZ(camNormMat.Column1.x, camNormMat.Column1.y, camNormMat.Column1.z);
            var xScFwd = new XYZ(camNormMat.Column2.x, camNormMat.Column2.y, camNormMat.Column2.z);
            var viewOri = new ViewOrientation3D(scEye, xScUp, xScFwd);
          

            return CreateView3D(doc, viewOri, camParams.ProjectionType);
        }

        public static View3D? CreateView3D(
            Document doc, ViewOrientation3D viewOri, CameraTypes.ProjectionMode cameraProjection)
        {
            // LINQ First throws if the document has no three-dimensional view family type.
            var baseView3D = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewFamilyType))
                .Cast<ViewFamilyType>()
                .First(familyType => familyType.ViewFamily == ViewFamily.ThreeDimensional);
            // Perspective maps to a perspective view and Parallel to an isometric one; any other
            // projection value throws.
            View3D? rvtView = cameraProjection switch
            {
                CameraTypes.ProjectionMode.Perspective => View3D.CreatePerspective(doc, baseView3D.Id),
                CameraTypes.ProjectionMode.Parallel => View3D.CreateIsometric(doc, baseView3D.Id),
                _ => throw new ArgumentOutOfRangeException("cameraProjection", "cameraProjection" + cameraProjection.ToString())
            };

            // The orientation is applied only after creation, because the create calls take just
            // the document and family type.
            rvtView?.SetOrientation(viewOri);
            return rvtView;
        }
    }
}
