/*
 * Gathers view helpers for rendering sync: picking usable 3D views, finding elements cut by a
 * section box or lying behind decals, testing whether a section box is rotated, and converting a
 * camera position and quaternion into a Revit view orientation. Cut detection has two paths. An
 * axis-aligned box uses bounding-box filters directly, while a rotated box is approximated by six
 * thin solids laid along its faces, and elements touching them count as cut. Searches are limited
 * to the view for host documents but span the whole document for linked ones.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Eltador.Revit.Plugin.RenderingSync.Geometry;
using GlmSharp;

namespace Eltador.Revit.Plugin.RenderingSync
{
    internal static class ViewUtils
    {
        /// <summary>
        /// The six unit axis directions. A transform is axis aligned when each of its basis vectors
        /// matches one of them.
        /// </summary>
        private static readonly XYZ[] BasisVectors =
        {
            XYZ.BasisX, -XYZ.BasisX,
            XYZ.BasisY, -XYZ.BasisY,
            XYZ.BasisZ, -XYZ.BasisZ
        };

        /// <summary>
        /// The cast cannot fail, because IsValidEltadorView only passes View3D instances.
        /// </summary>
        public static View3D[] GetAll3DViews(this Document doc)
        {
            var viewCollection = GetAllViews(doc);
            return viewCollection.Where(view => IsValidEltadorView(view)).Cast<View3D>().ToArray();
        }

        public static IEnumerable<View> GetAllViews(Document doc)
        {
            var allViews = new FilteredElementCollector(doc);
            var types = allViews.OfClass(typeof(View));
            return types.Cast<View>();
        }

        /// <summary>
        /// A usable view must be a valid, printable, non-template View3D whose view type is ThreeD.
        /// </summary>
        internal static bool IsValidEltadorView(View view)
        {
            var view3D = view as View3D;
            if (view3D == null)
            {
                return false;
            }

            return view3D.IsValidObject && view3D.CanBePrinted && !view3D.IsTemplate && view3D.ViewType == ViewType.ThreeD;
        }

        /// <summary>
        /// Returns true for schedules and for 3D views that are templates or perspective; every
        /// other view returns false.
        /// </summary>
        internal static bool IsViewDisablingExternalCommandsInOldRevitVersions(View view)
        {
            if (view is ViewSchedule)
            {
                return true;
            }

            if (view is View3D view3D)
            {
                if (view.IsTemplate)
                {
                    return true;
                }

                if (view3D.IsPerspective)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns an empty set when no section box is active. The box transform is combined with
        /// the inverse document transform so the box is expressed in the searched document's
        /// coordinates. Linked documents are searched whole rather than through the view.
        /// </summary>
        public static HashSet<ElementId> GetCutElements(View3D view, Document document, Transform documentTransform, ILogger logger)
        {
            if (!view.IsSectionBoxActive)
            {
                return new HashSet<ElementId>();
            }

            var boundingBox = view.GetSectionBox();
            var transform = documentTransform.Inverse.Multiply(boundingBox.Transform);
            var cutFilter = GetCutFilter(boundingBox, transform, logger);
            var collector = document.IsLinked ? new FilteredElementCollector(document) : new FilteredElementCollector(document, view.Id);
            return new HashSet<ElementId>(collector.WherePasses(cutFilter).ToElementIds());
        }

        /// <summary>
        /// Works in two steps: it collects decal ids and returns an empty set when there are none,
        /// then keeps family instances whose bounding boxes touch any decal box.
        /// </summary>
        public static HashSet<ElementId> GetElementsBehindDecals(View3D view, Document document)
        {
            var decalsCollector = document.IsLinked ? new FilteredElementCollector(document) : new FilteredElementCollector(document, view.Id);
            decalsCollector.WhereIsDecal();
            var decals = decalsCollector.ToElementIds();
            if (decals.Count == 0)
            {
                return new HashSet<ElementId>();
            }

            var collector = document.IsLinked ? new FilteredElementCollector(document) : new FilteredElementCollector(document, view.Id);
            var decalsFilter = FilterForElementsBehindDecals(document, view, decals);
            collector.OfClass(typeof(FamilyInstance));
            collector.WherePasses(decalsFilter);
            return new HashSet<ElementId>(collector.ToElementIds());
        }

        /// <summary>
        /// Builds one intersects filter per decal from its bounding box in the view, widened by
        /// 0.02 on both sides of each axis. For example, a box from (1,1,1) to (2,2,2) becomes
        /// (0.98,0.98,0.98) to (2.02,2.02,2.02). Decals without a box in the view are skipped, so
        /// the list can be empty even when decals exist.
        /// </summary>
        public static ElementFilter FilterForElementsBehindDecals(
            Document document, View3D view, ICollection<ElementId> decals)
        {
            var filters = new List<ElementFilter>();
            foreach (var decalId in decals)
            {
                var box = document.GetElement(decalId).get_BoundingBox(view);
                if (box == null)
                {
                    continue;
                }

                var transformedOutline = box.GetTransformedOutline(box.Transform);
                var offsetInMillimeters = 0.02;
                transformedOutline.MinimumPoint -= new XYZ(offsetInMillimeters, offsetInMillimeters, offsetInMillimeters);
                transformedOutline.MaximumPoint += new XYZ(offsetInMillimeters, offsetInMillimeters, offsetInMillimeters);
                var filter = new BoundingBoxIntersectsFilter(transformedOutline);
                filters.Add(filter);
            }

            // Revit refuses an empty OR filter; without any decal box, a filter that passes no element.
            return filters.Count == 0
                ? new LogicalAndFilter(new ElementCategoryFilter(BuiltInCategory.OST_Walls), new ElementCategoryFilter(BuiltInCategory.OST_Walls, true))
                : new LogicalOrFilter(filters);
        }

        /// <summary>Gets filter of element which are cut by section box. Section box can be any
        /// arbitrary orientation, however it must be axis-aligned in revit's space</summary>
        private static ElementFilter GetCutFilter(BoundingBoxXYZ box, Transform transform, ILogger logger)
        {
            // bounding box intersects filter will leave us with all elements,
            // bounding box is inside filter will leave us with all elements that are full contained inside
            // therefore, we need to locate elements which are only crossing the border of the bb

            var isTransformAxisAligned = IsAxisAlignedTransformation(transform);
            // Because the inside filter is inverted, elements that intersect the outline but are
            // not wholly inside it are exactly those crossing its border.
            if (isTransformAxisAligned)
            {
                var outline = box.GetTransformedOutline(transform);
                var intersectsFilter = new BoundingBoxIntersectsFilter(outline);
                var insideFilter = new BoundingBoxIsInsideFilter(outline, true);

                return new LogicalAndFilter(intersectsFilter, insideFilter);
            }
            else
            {
                logger.LogWarning($"Section box is not axis aligned in coordinates of project: BBox({box.Min}/{box.Max}) Transform({transform.BasisX}/{transform.BasisY}/{transform.BasisZ}/{transform.Origin}");
                // if section box is not axis aligned to the system geometry, we creates a shape near the section box,
                // and search all objects which are going to be in cut inside this shape

                var solids = CreateSolidNearBoundingBoxFaces(box, transform, 0.00001).ToList();
                // Each face of the box gets a slab 0.00001 thick, and an element hitting any of
                // the slabs counts as cut.
                var elementFilters = solids.Select(x => new ElementIntersectsSolidFilter(x)).ToList<ElementFilter>();
                return new LogicalOrFilter(elementFilters);
            }
        }

        /// <summary>Checks whether view has section box which cannot be described by Outline which requires basis vectors to be along axes</summary>
        /// <param name="view">View to check whether it has section box such that the section box is rotated</param>
        /// <param name="boundingBox">Section box of the view</param>
        /// <returns>Whether view has rotated section box</returns>
        public static bool HasRotatedSectionBox(View3D view, out BoundingBoxXYZ boundingBox)
        {
            if (!view.IsSectionBoxActive)
            {
                boundingBox = null;
                return false;
            }

            var sectionBox = view.GetSectionBox();
            // An axis-aligned box is reported as not rotated with a null out value, so callers
            // only get a box back when it is rotated.
            if (sectionBox == null || IsAxisAlignedTransformation(sectionBox.Transform))
            {
                boundingBox = null;
                return false;
            }

            boundingBox = sectionBox;
            return true;
        }

        /// <summary>
        /// Each basis vector must almost equal one of the six axis directions. A 90 degree turn
        /// about Z gives BasisX (0,1,0), which matches Y, so the transform is aligned; a 45 degree
        /// turn gives (0.707,0.707,0), which matches none.
        /// </summary>
        public static bool IsAxisAlignedTransformation(Transform transform)
        {
            var basisVectors = new[]
            {
                transform.BasisX, transform.BasisY, transform.BasisZ,
            };
            foreach (var basis in basisVectors)
            {
                var contains = BasisVectors.Any(basis.IsAlmostEqualTo);
                if (!contains)
                {
                    return false;
                }
            }

            return true;
        }

        private static IEnumerable<Solid> CreateSolidNearBoundingBoxFaces(BoundingBoxXYZ bbox, Transform transform, double size)
        {
            // Corner index bits choose Max over Min: bit 0 for X, bit 1 for Y and bit 2 for Z. For
            // example, corner 5 is (Max.X, Min.Y, Max.Z).
            var points = new[]
            {
                new XYZ(bbox.Min.X, bbox.Min.Y, bbox.Min.Z),
                new XYZ(bbox.Max.X, bbox.Min.Y, bbox.Min.Z),
                new XYZ(bbox.Min.X, bbox.Max.Y, bbox.Min.Z),
                new XYZ(bbox.Max.X, bbox.Max.Y, bbox.Min.Z),
                new XYZ(bbox.Min.X, bbox.Min.Y, bbox.Max.Z),
                new XYZ(bbox.Max.X, bbox.Min.Y, bbox.Max.Z),
                new XYZ(bbox.Min.X, bbox.Max.Y, bbox.Max.Z),
                new XYZ(bbox.Max.X, bbox.Max.Y, bbox.Max.Z)
            };

            points = System.Array.ConvertAll(points, transform.OfPoint);

            // Each face lists its four corners in loop order, together with the direction pointing
            // from that face into the box; the Min.X face, for example, pairs with +X.
            var indexedFaces = new[]
            {
                new {Direction = XYZ.BasisX, Indices = new[] {0, 2, 6, 4}},
                new {Direction = -XYZ.BasisX, Indices = new[] {1, 3, 7, 5}},
                new {Direction = XYZ.BasisY, Indices = new[] {0, 1, 5, 4}},
                new {Direction = -XYZ.BasisY, Indices = new[] {2, 3, 7, 6}},
                new {Direction = XYZ.BasisZ, Indices = new[] {0, 1, 3, 2}},
                new {Direction = -XYZ.BasisZ, Indices = new[] {4, 5, 7, 6}}
            };

            foreach (var face in indexedFaces)
            {
                // The modulo closes the loop by joining the fourth corner back to the first.
                var lines = Enumerable.Range(0, 4).Select(i =>
                    Line.CreateBound(points[face.Indices[i]], points[face.Indices[(i + 1) % 4]])
                ).ToList<Curve>();

                var faceLoop = CurveLoop.Create(lines);
                var loops = new List<CurveLoop>();
                loops.Add(faceLoop);
                // The inward direction is rotated with the box, so each slab is extruded into the
                // box along the box's own axes.
                var result = transform.OfVector(face.Direction);
                // Solids are yielded lazily; GetCutFilter materialises them with ToList.
                yield return GeometryCreationUtilities.CreateExtrusionGeometry(loops, result, size);
            }
        }
        
        /// <summary>Creates view orientation, location and direction of the view having transformation from Revit</summary>
        public static ViewOrientation3D ConvertCamera(dvec3 position, dquat orientation)
        {
            // The position is lifted to homogeneous coordinates with w = 1 so that the translation
            // in InverseWorldTransformation applies.
            var v1 = RevitGeometryParser.InverseWorldTransformation * new dvec4(position, 1);
            var newOrigin = new XYZ(v1.x, v1.y, v1.z);

            var rotation = Calculator.RotateQuat(orientation, RevitGeometryParser.WorldRotation.Transposed);
            var transformed = rotation.ToMat3;

            // The return passes Column2 as the up direction and Column1 into the forward slot of
            // ViewOrientation3D, whose parameters are eye, up and forward.
            var right = new XYZ(transformed.Column1.x, transformed.Column1.y, transformed.Column1.z);
            var up = new XYZ(transformed.Column2.x, transformed.Column2.y, transformed.Column2.z);

            return new ViewOrientation3D(newOrigin, up, right);
        }

        public static ViewFamilyType GetViewFamilyType(Document doc)
        {
            var collector = new FilteredElementCollector(doc);
            collector.OfClass(typeof(ViewFamilyType));
            // First throws when the document holds no three-dimensional view family type.
            return collector.Cast<ViewFamilyType>().First(type => type.ViewFamily == ViewFamily.ThreeDimensional);
        }
    }
}
