using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Eltador.Revit.Plugin;
using Microsoft.Practices.Unity;

namespace App
{
    internal static class ViewHelpers
    {
        private static readonly XYZ[] _basisVectors = new[]
        {
            XYZ.BasisX, -XYZ.BasisX, XYZ.BasisY, -XYZ.BasisY, XYZ.BasisZ, -XYZ.BasisZ
        };

        /// <summary>
        ///   Creates a list of all perspective and isometric views on the given document.
        /// </summary>
        public static ViewSet GetPrintable3DViews(Document doc)
        {
            var viewSet = new ViewSet();

            foreach (var view in GetAllViews(doc))
                if (IsPrintable3DView(view))
                    viewSet.Insert(view);

            return viewSet;
        }

        /// <summary>
        ///   Returns all views on the given document.
        /// </summary>
        public static IEnumerable<View> GetAllViews(Document doc)
        {
            var viewCollector = new FilteredElementCollector(doc);
            return viewCollector.OfClass(typeof (View)).Cast<View>();
        }

        /// <summary>
        ///   Checks whether a given view is a printable, non-template 3D view.
        /// </summary>
        internal static bool IsPrintable3DView(View vv)
        {
            var v = vv as View3D;
            if (v == null)
                return false;
            // The ViewType check excludes View3D instances whose type is not ThreeD, and templates
            // are never printable here.
            return v.IsValidObject && v.CanBePrinted && !v.IsTemplate && v.ViewType == ViewType.ThreeD;
        }

        // checks if a given view will be synchronized to the renderer view
        internal static bool IsExportableView(View vv)
        {
            // The version check comes first, so at version values of 5 or more no view is
            // exported, whatever its kind.
            if ((int)EltadorRevitPlugin.Instance.Container.Resolve<IRevitInfo>().RevitVersion >= 5)
                return false;
            if (vv is ViewSchedule)
                return true;
            var v = vv as View3D;
            if (v != null)
            {
                // Templates count as exportable even when they are not perspective.
                if (vv.IsTemplate)
                    return true;
                return v.IsPerspective;
            }
            return false;
        }

        /// <summary>
        ///   Gets all elements that intersect the boundary of the section box of the given view.
        /// </summary>
        public static HashSet<ElementId> GetSectionBoxElementIds(View3D v, Document doc, Transform relTransform,
            ILogger2 logger)
        {
            if (!v.IsSectionBoxActive)
                return new HashSet<ElementId>();

            var sectionBox = v.GetSectionBox();

            // The section box transform is relative to the link, so applying the inverse of
            // relTransform brings it into this document's coordinate space before the outline is
            // built.
            var sectionBoxTransform = relTransform.Inverse.Multiply(sectionBox.Transform);
            var filter = GetSectionBoxFilter(sectionBox, sectionBoxTransform, logger);
            return new HashSet<ElementId>(
                (doc.IsLinked ? new FilteredElementCollector(doc) : new FilteredElementCollector(doc, v.Id))
                    .WherePasses(filter).ToElementIds());
        }

        // gets all family instances whose bounding box intersects (partly) the bounding box
        // of an element visible in the given view
        public static HashSet<ElementId> GetIntersectingElementIds(View3D v, Document doc)
        {
            // all visible elements in the current view
            var viewCollector = doc.IsLinked
                ? new FilteredElementCollector(doc)
                : new FilteredElementCollector(doc, v.Id);

            // The collector is filtered in place, so viewElementIds only reflects elements that
            // pass this filter.
            FilteredElementCollectorExtensions.FilterNonNegativeParameter(viewCollector);
            var viewElementIds = viewCollector.ToElementIds();

            // With no visible elements there would be nothing to OR together, so this returns
            // early with an empty set.
            if (viewElementIds.Count == 0)
                return new HashSet<ElementId>();

            var viewCollector2 = doc.IsLinked
                ? new FilteredElementCollector(doc)
                : new FilteredElementCollector(doc, v.Id);

            var filter = BuildBoundingBoxFilter(doc, v, viewElementIds);
            // OfClass narrows viewCollector2 itself, so the ids returned below are family
            // instances only.
            viewCollector2.OfClass(typeof (FamilyInstance));

            var fcs = viewCollector2.WherePasses(filter);

            return new HashSet<ElementId>(viewCollector2.ToElementIds());
        }

        public static ElementFilter BuildBoundingBoxFilter(Document doc, View3D v, ICollection<ElementId> ids)
        {
            var sectionBoxFilter = new List<ElementFilter>();

            foreach (var elId in ids)
            {
                var el = doc.GetElement(elId);
                var bb = el.get_BoundingBox(v);
                if (bb == null)
                    continue;
                var outl = BoundingBoxExtensions.GetOutline(bb, bb.Transform);
                // The offset is in Revit internal units. A box spanning 0..1 on an axis becomes
                // -0.02..1.02, so elements that only touch are still caught.
                const double offset = 0.02d; // add a bit in order to cover all cases

                outl.MinimumPoint -= new XYZ(offset, offset, offset);
                outl.MaximumPoint += new XYZ(offset, offset, offset);
                var filterInside = new BoundingBoxIntersectsFilter(outl);

                sectionBoxFilter.Add(filterInside);
            }
            if (sectionBoxFilter.Count == 0)
                return new LogicalAndFilter(new ElementIsElementTypeFilter(false), new ElementIsElementTypeFilter(true));
            var elemFilter = new LogicalOrFilter(sectionBoxFilter);
            return elemFilter;
        }

        // gets a filter for elements intersecting the boundary of the given section box
        // if it is axis-aligned, we optimize by using the fast bounding box intersection test
        // otherwise we have to do some geometry extraction
        private static ElementFilter GetSectionBoxFilter(BoundingBoxXYZ boundingBoxXYZ,
            Transform boundingBoxXYZTransform, ILogger2 logger)
        {
            // check if bounding box is axis aligned
            if (IsAxisAligned(boundingBoxXYZTransform))
            {
                var outline = BoundingBoxExtensions.GetOutline(boundingBoxXYZ, boundingBoxXYZTransform);
                var filterIntersect = new BoundingBoxIntersectsFilter(outline);
                // The second argument inverts the filter, so this matches elements not fully
                // inside the outline. Combined with the intersects test, the AND keeps only
                // elements that cross the box boundary.
                var filterInside = new BoundingBoxIsInsideFilter(outline, true);
                var andFilter = new LogicalAndFilter(filterIntersect, filterInside);
                return andFilter;
            }
            // slow path, do the implicit geometry extraction
            LogWriter.Error(logger,
                "Invalid section box (axis not axis-aligned in world-space). Will rely on intersection tests for elements with implicit geometry extraction that might be slow, " +
                $"min = {boundingBoxXYZ.Min}, max = {boundingBoxXYZ.Max}, x-axis = {boundingBoxXYZTransform.BasisX}, y-axis = {boundingBoxXYZTransform.BasisY}, z-axis = {boundingBoxXYZTransform.BasisZ}, transform = {boundingBoxXYZTransform.Origin}");
            // Each face becomes a slab 0.00001 thick. An element passes the OR when it touches any
            // face, which approximates "crosses the boundary" for a rotated box.
            return new LogicalOrFilter(
                GetSectionBoxSolids(boundingBoxXYZ, boundingBoxXYZTransform, 0.00001d)
                    .ToList()
                    .Select(x => new ElementIntersectsSolidFilter(x))
                    .ToList<ElementFilter>());
        }

        // gets the section box of the given view if it is active and not axis-aligned
        public static bool TryGetSectionBox(View3D v, out BoundingBoxXYZ sectionBox)
        {
            if (!v.IsSectionBoxActive)
            {
                sectionBox = null;
                return false;
            }

            var box = v.GetSectionBox();
            // Axis-aligned boxes return false here because the fast outline test in
            // GetSectionBoxFilter already covers them.
            if (box == null || IsAxisAligned(box.Transform))
            {
                sectionBox = null;
                return false;
            }

            sectionBox = box;
            return true;
        }

        // checks if every axis of the given transform lies along a world axis
        public static bool IsAxisAligned(Transform transform)
        {
            // Each of the three axes must be almost equal to one of ±X, ±Y or ±Z. Axes that are
            // swapped or flipped still count as aligned.
            foreach (var axis in new[] {transform.BasisX, transform.BasisY, transform.BasisZ})
                if (!_basisVectors.Any(axis.IsAlmostEqualTo))
                    return false;
            return true;
        }

        // gets the 6 solids of a 3d box (needed for the complicated intersection with the box)
        private static IEnumerable<Solid> GetSectionBoxSolids(BoundingBoxXYZ box, Transform transform, double thickness)
        {
            var points = new[]
            {
                new XYZ(box.Min.X, box.Min.Y, box.Min.Z), new XYZ(box.Max.X, box.Min.Y, box.Min.Z),
                new XYZ(box.Min.X, box.Max.Y, box.Min.Z), new XYZ(box.Max.X, box.Max.Y, box.Min.Z),
                new XYZ(box.Min.X, box.Min.Y, box.Max.Z), new XYZ(box.Max.X, box.Min.Y, box.Max.Z),
                new XYZ(box.Min.X, box.Max.Y, box.Max.Z), new XYZ(box.Max.X, box.Max.Y, box.Max.Z)
            };

            // The corners are built from Min and Max in box-local space, then moved through the
            // box transform. Face indices below refer to this order: bit 0 of the index is X, bit
            // 1 is Y, bit 2 is Z.
            points = Array.ConvertAll(points, transform.OfPoint);

            // all 6 faces are defined by an extrusion direction & four vertex indices
            var data = new[]
            {
                new {offset = XYZ.BasisX, vtx = new[] {0, 2, 6, 4}},
                new {offset = -XYZ.BasisX, vtx = new[] {1, 3, 7, 5}},
                new {offset = XYZ.BasisY, vtx = new[] {0, 1, 5, 4}},
                new {offset = -XYZ.BasisY, vtx = new[] {2, 3, 7, 6}},
                new {offset = XYZ.BasisZ, vtx = new[] {0, 1, 3, 2}},
                new {offset = -XYZ.BasisZ, vtx = new[] {4, 5, 7, 6}}
            };

            foreach (var f in data)
            {
                // outline of the face
                var bottom = CurveLoop.Create(Enumerable.Range(0, 4)
                    .Select(
                        i =>
                            (Curve)
                                Line.CreateBound(points[f.vtx[i]],
                                    points[f.vtx[(i + 1)%4]]))
                    .ToList());
                var loopList = new List<CurveLoop> {bottom};

                // The extrusion direction is turned from a box-local axis into world space, so
                // each slab lies along the box's own rotated axes.
                var dir = transform.OfVector(f.offset.Normalize());
                var solid = GeometryCreationUtilities.CreateExtrusionGeometry(loopList, dir, thickness);
                yield return solid;
            }
        }

        public static View3D CreateViewFromCamera(IApiProvider apiProvider, Document doc,
            ViewKind v = ViewKind.Perspective)
        {
            // Disposing the handle at the end of the using releases camera access even if view
            // creation throws.
            using (var cp = apiProvider.RequestCameraApiAccess())
            {
                var origin = -XYZ.BasisY;
                // Filled by reference. The success result is not checked before the params are
                // read.
                var internCp = default(CameraDefinitions.CameraParams);
                var success = cp.WaitForLatestCameraParams(ref internCp);

                var cp2 = CameraTransforms.ExtractParams(internCp);

                var xyz = new XYZ(cp2.x, cp2.y, cp2.z);
                // Yaw rotates about Z and pitch about X. With both angles zero the view looks
                // along -Y, which is where origin points.
                var transform = Transform.CreateRotation(XYZ.BasisZ, cp2.yaw)
                    *Transform.CreateRotation(XYZ.BasisX, -cp2.pitch);

                var dir = transform.OfVector(origin);

                var newView = CreateView3D(doc, xyz, dir, v);
                return newView;
            }
        }

        // coordinates are in revit space of course
        public static View3D CreateView3D(Document doc, XYZ loc, XYZ dir, ViewKind v = ViewKind.Perspective)
        {
            var viewFamilyTypes = new FilteredElementCollector(doc).OfClass(typeof (ViewFamilyType))
                .Select(x => x as ViewFamilyType)
                .Where(x => x.ViewFamily == ViewFamily.ThreeDimensional);

            // First throws when the document has no three-dimensional ViewFamilyType.
            var viewFamilyType = viewFamilyTypes.First();
            View3D view;

            switch (v)
            {
                case ViewKind.Perspective:
                    view = View3D.CreatePerspective(doc, viewFamilyType.Id);
                    break;
                case ViewKind.Isometric:
                    view = View3D.CreateIsometric(doc, viewFamilyType.Id);
                    break;
                default:
                    // Only Perspective and Isometric are handled. Any other cast value throws
                    // before a view exists.
                    throw new ArgumentOutOfRangeException("v", "Invalid enum value " + v);
            }
            if (view != null)
            {
                // position is given by world origin
                var upVec = dir.CrossProduct(new XYZ(0, 0, 1)).CrossProduct(dir);
                view.SetOrientation(new ViewOrientation3D(loc, upVec, dir));
            }

            return view;
        }

        public enum ViewKind
        {
            Perspective = 0,
            Isometric = 1
        }
    }
}
