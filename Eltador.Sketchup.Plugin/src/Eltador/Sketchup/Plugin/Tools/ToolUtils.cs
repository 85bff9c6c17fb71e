/*
 * Static helpers shared by the tools: handle colors and sizes, screen-space hit testing of points,
 * a ray-to-line closest-point calculation, vertex arrays for cones, disks, rings and rectangular
 * and conical frustums, and a 2D arrow icon drawn at a position. The geometry builders return
 * vertices in a local frame around the origin, with Z as the axis of extrusion. Both frustum
 * shapes widen along Z by the same fixed 10-degree beam angle.
 */
namespace Eltador.Sketchup.Plugin.Tools
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using GlmSharp;

    using Eltador.Sketchup.Plugin.Tools.ToolActions;
    using Eltador.Sketchup.SketchupApi.Sketchup;

    #endregion

    public static class ToolUtils
    {
        #region Constants

        /// <summary>
        /// Colors are RGBA bytes; this one is opaque red.
        /// </summary>
        public static readonly gvec4<byte> InactiveHandleColor = new gvec4<byte>(255, 0, 0, 255);

        public static readonly gvec4<byte> InactiveRotationHandleColor = new gvec4<byte>(255, 0, 255, 255);

        public static readonly gvec4<byte> ActiveHandleColor = new gvec4<byte>(0, 0, 255, 255);

        /// <summary>
        /// Yellow with alpha 35 out of 255, so it is mostly transparent.
        /// </summary>
        public static readonly gvec4<byte> HighlightColor = new gvec4<byte>(255, 255, 0, 35);

        public static readonly gvec4<byte> HighlightEdgeColor = new gvec4<byte>(127, 127, 127, 255);

        /// <summary>
        /// Shared widening angle of both frustum shapes, in radians.
        /// </summary>
        private static readonly double FrustumBeamAngle = Calculator.DegreeToRadian(10);

        #endregion

        #region Fields

        public const int HandleSize = 10;

        /// <summary>
        /// Measured in pixels per axis, so the hit area is an 11 by 11 square centered on the
        /// projected point.
        /// </summary>
        private const int HandleHitDetectionThreshold = 5;
        private const int NumberOfFrustumSegments = 16;

        #endregion

        #region Methods

        public static bool IsNearPoint(ViewMouseInteraction viewMouseInteraction, dvec3 pt)
        {
            return IsNearPoint(viewMouseInteraction.View, viewMouseInteraction.X, viewMouseInteraction.Y, pt);
        }

        /// <summary>
        /// Compares in screen space: a point projected to (103, 96) with the cursor at (100, 100)
        /// is a hit, since both 3 and 4 are at most 5.
        /// </summary>
        public static bool IsNearPoint(IView view, double x, double y, dvec3 pt)
        {
            dvec2 ptOnScreen = view.ScreenCoords(pt);
            return (System.Math.Abs(ptOnScreen.x - x) <= HandleHitDetectionThreshold) &&
                   (System.Math.Abs(ptOnScreen.y - y) <= HandleHitDetectionThreshold);
        }

        /// <summary>
        /// Returns the point on the line through supportVector and directionVector (a second point,
        /// not a direction) that is closest to the ray. normalVec lies in the plane of the ray
        /// direction and the line direction and is perpendicular to the ray, and s puts the result
        /// in the plane through the ray with that normal. Example: line (0,0,0)-(1,0,0), ray from
        /// (3,2,5) along (0,0,-1): normalVec = (-1,0,0), s = (-3 - 0) / -1 = 3, giving (3,0,0),
        /// directly below the ray.
        /// </summary>
        public static dvec3 GetPerpendicularBasePoint(Tuple<dvec3, dvec3> ray, dvec3 supportVector, dvec3 directionVector)
        {
            dvec3 rayP = ray.Item1;
            dvec3 rayN = ray.Item2;
            dvec3 supportP = supportVector;
            dvec3 supportN = directionVector - supportVector;
            dvec3 normalVec = dvec3.Cross(rayN, dvec3.Cross(rayN, supportN));
            double s = (dvec3.Dot(rayP, normalVec) - dvec3.Dot(supportP, normalVec)) / dvec3.Dot(supportN, normalVec);
            return supportVector + s * (directionVector - supportVector);
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Apex at the origin and base circle at z = length; segments + 1 rim points follow the
        /// apex, the last at 2π repeating the first to close the fan, so 4 segments give 6
        /// vertices.
        /// </summary>
        public static dvec3[] CreateConeTriangleFan(double length, double radius, int segments)
        {
            var triangleFan = new dvec3[segments + 2];

            triangleFan[0] = dvec3.Zero;
            for (int i = 0; i <= segments; ++i)
            {
                double angle = (double) i / segments * System.Math.PI * 2;
                triangleFan[i + 1] = new dvec3(System.Math.Cos(angle) * radius, System.Math.Sin(angle) * radius, length);
            }

            return triangleFan;
        }

        /// <summary>
        /// Eight triangles (24 vertices) cover the four side faces of the frustum, two per face;
        /// the top and bottom stay open.
        /// </summary>
        public static dvec3[] CreateFrustumTriangles(double width, double length, double height)
        {
            var vertices = CreateFrustumVertices(width, length, height, FrustumBeamAngle);

            return new[]
                   {
                       vertices[0], vertices[1], vertices[4],
                       vertices[1], vertices[5], vertices[4],
                       vertices[1], vertices[3], vertices[5],
                       vertices[3], vertices[7], vertices[5],
                       vertices[2], vertices[0], vertices[6],
                       vertices[0], vertices[4], vertices[6],
                       vertices[3], vertices[2], vertices[7],
                       vertices[2], vertices[6], vertices[7]
                   };
        }

        /// <summary>
        /// One continuous line strip of 18 points that passes along all twelve frustum edges,
        /// revisiting some vertices and edges on the way.
        /// </summary>
        public static dvec3[] CreateFrustumPolyLine(double width, double length, double height)
        {
            var vertices = CreateFrustumVertices(width, length, height, FrustumBeamAngle);
            
            var triangleFan = new List<dvec3>
                              {
                                  vertices[0],
                                  vertices[2],
                                  vertices[6],
                                  vertices[7],
                                  vertices[5],
                                  vertices[4],
                                  vertices[0],
                                  vertices[1],
                                  vertices[3],
                                  vertices[2],
                                  vertices[6],
                                  vertices[4],
                                  vertices[5],
                                  vertices[1],
                                  vertices[3],
                                  vertices[7],
                                  vertices[3],
                                  vertices[1]
                              };

            return triangleFan.ToArray();
        }

        /// <summary>
        /// Indices 0-3 are the base rectangle at z = 0 and 4-7 the matching top corners at z =
        /// height, each pushed outward by height·tan(angle) in x and y; everything is then centered
        /// on the origin in x and y. Example: width 2, length 4, height 10 gives an offset of about
        /// 1.763, so vertex 0 becomes (-1,-2,0) and vertex 4 about (-2.763,-3.763,10).
        /// </summary>
        private static dvec3[] CreateFrustumVertices(double width, double length, double height, double frustumAngle)
        {
            var vertices = new dvec3[8];

            vertices[0] = dvec3.Zero;
            vertices[1] = new dvec3(width, 0, 0);
            vertices[2] = new dvec3(0, length, 0);
            vertices[3] = new dvec3(width, length, 0);

            double frustumOffset = height * System.Math.Tan(frustumAngle);
            vertices[4] = new dvec3(-frustumOffset, -frustumOffset, height);
            vertices[5] = new dvec3(width + frustumOffset, -frustumOffset, height);
            vertices[6] = new dvec3(-frustumOffset, length + frustumOffset, height);
            vertices[7] = new dvec3(width + frustumOffset, length + frustumOffset, height);

            var halfWidth = width / 2;
            var halfLength = length / 2;

            for (var i = 0; i < vertices.Length; i++)
            {
                vertices[i].x -= halfWidth;
                vertices[i].y -= halfLength;
            }
            return vertices;
        }

        /// <summary>
        /// 16 segments, each quad between neighboring spokes split into two triangles, for 96
        /// vertices; the modulo wraps the last quad back to spoke 0, and only the side surface is
        /// built.
        /// </summary>
        public static dvec3[] CreateConicalFrustumTriangles(double length, double radius)
        {
            int numSegments = NumberOfFrustumSegments;
            var vertices = CreateConicalFrustumVertices(length, radius, numSegments, FrustumBeamAngle);

            var triangles = new dvec3[numSegments * 6];
            for (int i = 0; i < numSegments; i++)
            {
                var iVert = 2 * i;
                var iTri = 6 * i;

                var vert0 = vertices[iVert];
                var vert1 = vertices[iVert + 1];
                var vert2 = vertices[(iVert + 2) % vertices.Length];
                var vert3 = vertices[(iVert + 3) % vertices.Length];

                triangles[iTri] = vert0;
                triangles[iTri + 1] = vert2;
                triangles[iTri + 2] = vert1;

                triangles[iTri + 3] = vert2;
                triangles[iTri + 4] = vert3;
                triangles[iTri + 5] = vert1;
            }

            return triangles;
        }

        /// <summary>
        /// Vertices are interleaved: even indices lie on the radius circle at z = 0, odd ones on
        /// the wider circle at z = length, whose radius grows by length·sin(angle).
        /// </summary>
        private static dvec3[] CreateConicalFrustumVertices(double length, double radius, int segments, double frustumAngle)
        {
            double frustum = radius + length * System.Math.Sin(frustumAngle);
            var vertices = new dvec3[segments * 2];
            for (int i = 0; i < segments; i++)
            {
                var angle = (2 * i) / (double) segments * System.Math.PI;
                vertices[2 * i] = new dvec3(System.Math.Cos(angle) * radius, 
                                            System.Math.Sin(angle) * radius,
                                            0);

                vertices[2 * i + 1] = new dvec3(System.Math.Cos(angle) * frustum,
                                                System.Math.Sin(angle) * frustum,
                                                length);
            }

            return vertices;
        }

        /// <summary>
        /// Two triangles: a left arrowhead at (-5,-5), (-10,0), (-5,5) and a right one at (15,-5),
        /// (15,5), (20,0), in pixels around the drawing position.
        /// </summary>
        public static dvec2[] CreateEastWestScrollIcon()
        {
            const double iconWidth = 20;
            const double scale = iconWidth / 4;

            return new[]
                   {
                       new dvec2(-iconWidth * 0.25, -scale),
                       new dvec2(-iconWidth * 0.5, 0),
                       new dvec2(-iconWidth * 0.25, scale),
                       new dvec2(iconWidth * 0.75, -scale),
                       new dvec2(iconWidth * 0.75, scale),
                       new dvec2(iconWidth, 0)
                   };
        }

        /// <summary>
        ///     Creates a triangle fan to draw a disk in 3D space (using Unit.Z as normal direction).
        /// </summary>
        /// <param name="r">Radius of the disk</param>
        /// <param name="segments">Number of segments to draw the disk</param>
        /// <returns>An array of all triangles</returns>
        public static dvec3[] CreateDiskFan(double r, int segments)
        {
            // Center first, then segments + 1 rim points, the last repeating the first at 2π to
            // close the fan.
            var triangleFan = new List<dvec3>(segments + 2) { dvec3.Zero };

            for (int i = 0; i <= segments; ++i)
            {
                double angle = (double)i / segments * System.Math.PI * 2;
                triangleFan.Add(new dvec3(System.Math.Cos(angle) * r, System.Math.Sin(angle) * r, 0));
            }

            return triangleFan.ToArray();
        }

        /// <summary>
        /// Flat ring between radii r1 and r2, two triangles per segment and 6·segments vertices;
        /// the modulo wraps the last segment to angle 0, so no angle is duplicated.
        /// </summary>
        public static dvec3[] CreateOuterDisk(double r1, double r2, int segments)
        {
            int segmentCount = segments;

            var triangles = new List<dvec3>(segmentCount * 6);

            var angles = Enumerable.Range(0, segmentCount).Select(i => (double)i / segmentCount * System.Math.PI * 2)
                                                           .ToArray();
            var sin = System.Array.ConvertAll(angles, System.Math.Sin);
            var cos = System.Array.ConvertAll(angles, System.Math.Cos);

            dvec3 VertexAt(int i, double r)
            {
                return new dvec3(cos[i] * r, sin[i] * r, 0);
            }

            for (int i = 0; i < segmentCount; i++)
            {
                int k = (i + 1) % segmentCount;
                dvec3 v1 = VertexAt(i, r1);
                dvec3 v2 = VertexAt(i, r2);
                dvec3 v3 = VertexAt(k, r1);
                dvec3 v4 = VertexAt(k, r2);
                triangles.AddRange(new[]
                                   {
                                       v1, v2, v3, v3, v2, v4
                                   });
            }

            return triangles.ToArray();
        }

        #endregion

        #region Calculations

        /// <summary>
        /// Result is in radians from 0 to π; (1,0,0) and (0,1,0) give π/2.
        /// </summary>
        public static double GetAngleBetween(dvec3 a, dvec3 b)
        {
            return System.Math.Acos(dvec3.Dot(a, b) / (a.Length * b.Length));
        }

        /// <summary>
        /// Uses the model's ray hit when there is one, otherwise a point 100 times the direction
        /// vector away from the center.
        /// </summary>
        public static dvec3 GetTargetFromDirection(IModel model,dvec3 center,dvec3 direction)
        {
            dvec3? target = model.RayTest(center, direction);

            return target ?? center + direction * 100;
        }

        #endregion

        #region View

        /// <summary>
        /// Offsets every icon point by (x, y) and draws them as 2D triangles, so each three
        /// consecutive points make one triangle.
        /// </summary>
        public static void DrawIcon(IView view, dvec2[] iconPoints, double x, double y)
        {
            var shiftedPoints = new dvec2[iconPoints.Length];
            for (int i = 0; i < iconPoints.Length; ++i)
            {
                shiftedPoints[i] = new dvec2(iconPoints[i].x + x, iconPoints[i].y + y);
            }
            view.DrawTriangles2D(shiftedPoints);
        }
        #endregion
    }
}
