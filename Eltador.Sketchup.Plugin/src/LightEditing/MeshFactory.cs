/*
 * Builds vertex arrays for light-editing gizmos and supplies the picking and placement maths they
 * use. Box and pyramid meshes share one eight-vertex frustum from LightBoxVertices. Cylinder
 * triangles and rings share one interleaved near/far ring array from InfinityPoints. Box and
 * cylinder both widen by the fixed 10-degree spread angle. No method keeps state between calls;
 * the only shared values are constants and static readonly paints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;

namespace LightEditing {
  internal class MeshFactory {
    public const int DefaultDivisions = 10;
    /// <summary>
    /// Also used as the pixel tolerance in IsNearPoint.
    /// </summary>
    private const int DirectionLineWeight = 5;
    private const int DefaultResolution = 16;
    public static readonly Paint Red = ColorFactory.CreateOpaque( 255, 0, 0 );
    public static readonly Paint Magenta = ColorFactory.CreateOpaque( 255, 0, 255 );
    public static readonly Paint Blue = ColorFactory.CreateOpaque( 0, 0, 255 );
    public static readonly Paint TranslucentYellow = ColorFactory.Create( 255, 255, 0, 35 );
    public static readonly Paint Gray = ColorFactory.CreateOpaque( 127, 127, 127 );
    /// <summary>
    /// Spread angle applied to the far ends of the box and cylinder meshes.
    /// </summary>
    private static readonly double DefaultLensHFoV = AngleConverter.DegreesToRadians( 10 );

    public static bool IsNearPoint( PointerState hit, vec3 target ) {
      return IsNearPoint( hit.View, hit.X, hit.Y, target );
    }

    public static bool IsNearPoint( Canvas view, double x, double y, vec3 target ) {
      var viewPosition = view.CastScreenCoordinates( ( dvec3 ) target );

      // The test is a square, not a circle: a target projected to (100,100) counts as near a
      // pointer at (104,95) but not one at (106,100).
      bool xEqual = Math.Abs( viewPosition.x - x ) <= DirectionLineWeight;
      bool yEqual = Math.Abs( viewPosition.y - y ) <= DirectionLineWeight;

      return xEqual && yEqual;
    }

    /// <summary>
    /// Finds the point on the line through start and end that lies closest to the given line.
    /// </summary>
    public static vec3 IntersectPlane( Tuple<dvec3, dvec3> line, vec3 start, vec3 end ) {
      // Item1 is used as a point on the line and Item2 as its direction.
      var a = (vec3) line.Item1;
      var b = (vec3) line.Item2;
      var p = start;
      var d = end - start;
      // n is perpendicular to b and to b×d. The plane through a with normal n therefore holds the
      // given line and the common perpendicular, and the segment line crosses it at the closest
      // point.
      var n = vec3.Cross( b, vec3.Cross( b, d ) );

      // t = (a·n − p·n)/(d·n) and the result is p + t·d. If d is parallel to b, d·n is zero and
      // the result is not finite.
      return ( vec3.Dot( a, n ) - vec3.Dot( p, n ) ) / vec3.Dot( d, n ) * d + p;
    }

    public static vec3[] CreateFan( double height, double radius, int segmentCount ) {
      // Holds the apex at the origin, then segmentCount+1 rim points at z = height. The last rim
      // point repeats the first: with 4 segments the angles are 0, π/2, π, 3π/2 and 2π.
      var points = new vec3[segmentCount + 2];
      points[0] = vec3.Zero;

      for (int i = 0; i <= segmentCount; i++) {
        var angle = i / (double) segmentCount * 2 * Math.PI;

        points[i + 1] = new vec3(
          ( float ) ( Math.Cos( angle ) * radius ),
          ( float ) ( Math.Sin( angle ) * radius ),
          ( float ) height );
      }

      return points;
    }

    public static vec3[] CreateBoxTriangles( double width, double height, double length ) {
      var vec = LightBoxVertices(width, height, length, DefaultLensHFoV);

      // Eight triangles form the four sides joining the near rectangle (vertices 0–3, z=0) to the
      // far one (4–7). The tube is open because neither end is capped.
      return new [] {
        vec[0], vec[1], vec[4],
        vec[1], vec[5], vec[4],

        vec[1], vec[3], vec[5],
        vec[3], vec[7], vec[5],

        vec[2], vec[0], vec[6],
        vec[0], vec[4], vec[6],

        vec[3], vec[2], vec[7],
        vec[2], vec[6], vec[7],
      };
    }

    public static vec3[] CreatePyramidTriangles( double width, double height, double length ) {
      var vec = LightBoxVertices(width, height, length, DefaultLensHFoV);

      // Returns six triangles, 18 vertices, taken from the same eight vertices as the box.
      return new [] {
        vec[0], vec[2], vec[6],
        vec[7], vec[5], vec[4],

        vec[0], vec[1], vec[3],
        vec[2], vec[6], vec[4],
        vec[5], vec[1], vec[3],
        
        vec[7], vec[3], vec[1],
      };
    }

    private static vec3[] LightBoxVertices( double width, double height, double length, double fov ) {
      float foVRad = (float) width;
      float aspect = (float) height;
      float fromDist = (float) length;

      vec3[] vec = new vec3[ 8 ];

      vec[0] = vec3.Zero;

      vec[1] = new vec3(foVRad, 0, 0);
      vec[2] = new vec3(0, aspect, 0);
      vec[3] = new vec3(foVRad, aspect, 0);

      // The far rectangle grows by this amount on each side. For example, length 10 at 10° gives
      // tan ≈ 0.176, so offset ≈ 1.76.
      float offset = (float) (fromDist * Math.Tan( fov ));

      vec[ 4 ] = new vec3( -offset, -offset, fromDist );
      vec[ 5 ] = new vec3( foVRad + offset, -offset, fromDist );
      vec[ 6 ] = new vec3( -offset, aspect + offset, fromDist );
      vec[ 7 ] = new vec3( foVRad + offset, aspect + offset, fromDist );

      // Shifts x and y by half of width and height so the near rectangle is centred on the z axis.
      // Width 4 and height 2 give corners at x = ±2 and y = ±1; z is unchanged.
      float w = foVRad / 2;
      float h = aspect / 2;
      for (int i = 0; i < vec.Length; i++) {
        vec[ i ].x -= w;
        vec[ i ].y -= h;
      }

      return vec;
    }

    public static vec3[] CreateCylinderTriangles( double height, double radius ) {
      var segments = DefaultResolution;
      var vec = InfinityPoints( height, radius, segments, DefaultLensHFoV );
      // 16 segments with two triangles each gives 96 vertices.
      var vertices = new vec3[ segments * 6 ];

      for (int i = 0; i < segments; i++) {
        int idx = 2 * i;
        int v = 6 * i;

        var p0 = vec[ idx ];
        var p1 = vec[ idx + 1 ];
        // The modulo wraps the last segment back to points 0 and 1 and closes the cylinder.
        var p2 = vec[ ( idx + 2 ) % vec.Length ];
        var p3 = vec[ ( idx + 3 ) % vec.Length ];

        vertices[ v ] = p0;
        vertices[ v + 1 ] = p2;
        vertices[ v + 2 ] = p1;

        vertices[ v + 3 ] = p2;
        vertices[ v + 4 ] = p3;
        vertices[ v + 5 ] = p1;
      }

      return vertices;
    }

    public static Tuple<vec3[], vec3[]> CreateCylinderRings( double height, double radius ) {
      var segments = DefaultResolution;
      var vec = InfinityPoints( height, radius, segments, DefaultLensHFoV );

      var left = new vec3[ segments + 1 ];
      var right = new vec3[ segments + 1 ];

      // Each ring gets a closing point equal to its first point, so it ends where it started.
      left[ segments ] = vec[ 0 ];
      right[ segments ] = vec[ 1 ];

      for (int i = 0; i < segments; i++) {
        var idx = i * 2;
        left[ i ] = vec[ idx ];
        right[ i ] = vec[ idx + 1 ];        
      }

      return new Tuple<vec3[], vec3[]>( left, right );
    }

    private static vec3[] InfinityPoints( double height, double radius, int segments, double fov ) {
      // Uses sin here where the box uses tan. Height 100 and radius 5 give about 5 + 17.4 = 22.4.
      var infinityRadius = radius + (height * Math.Sin( fov ));

      float len = (float) height;

      // Even indices hold the near ring (radius, z=0) and odd indices the far ring
      // (infinityRadius, z=height), both at the same angle.
      var vec = new vec3[segments * 2];

      for (int i = 0; i < segments; i++) {
        // Equivalent to i·2π/segments, so the segments points are evenly spaced without repeating.
        var angle1 = ( 2 * i ) / ( double ) segments * Math.PI;
        vec[ 2 * i ] = new vec3(
          ( float ) ( Math.Cos( angle1 ) * radius ),
          ( float ) ( Math.Sin( angle1 ) * radius ),
          0f );

        vec[ 2 * i + 1 ] = new vec3(
          ( float ) ( Math.Cos( angle1 ) * infinityRadius ),
          ( float ) ( Math.Sin( angle1 ) * infinityRadius ),
          len );
      }

      return vec;
    }

    public static vec2[] CreateArrowHead() {
      float arrowLength = 20;
      float arrowHalfHeight = 5;

      // Six 2D points spanning x from −10 to 20 and y from −5 to 5 for arrow length 20.
      return new [] {
        new vec2(-arrowLength * .25f, -arrowHalfHeight), 
        new vec2(-arrowLength / 2, 0), 
        new vec2(-arrowLength * .25f, arrowHalfHeight),
        new vec2(arrowLength * .75f, -arrowHalfHeight),
        new vec2(arrowLength * .75f, arrowHalfHeight),
        new vec2(arrowLength, 0),
      };
    }

    public static vec3[] CreateCirclePoints( double radius, int segments ) {

      // Same layout as CreateFan but flat at z=0: the centre, then segments+1 rim points ending on
      // the start angle.
      var ret = new List<vec3>(segments + 2) {
        vec3.Zero,
      };

      for (int i = 0; i <= segments; i++) {
        double angle = i / ( double ) segments * Math.PI * 2;

        ret.Add(new vec3( ( float ) ( Math.Cos( angle ) * radius ), ( float ) ( Math.Sin( angle ) * radius ), 0f ));
      }

      return ret.ToArray();
    }

    public static vec3[] CreateAnnulusTriangles( double innerRadius, double outerRadius, int segments ) {
      var points = new List<vec3>( segments * 6 );

      // Sines and cosines are computed once per angle and read by GetPoint for both radii.
      var angles = Enumerable.Range( 0, segments ).Select( i => ( double ) i / segments * Math.PI * 2 ).ToArray();

      var sinValues = Array.ConvertAll( angles, Math.Sin );
      var cosValues = Array.ConvertAll( angles, Math.Cos );

      for (int i = 0; i < segments; i++) {
        // k wraps the last segment back to angle 0. With zero segments the loop never runs and an
        // empty array comes back.
        var k = ( i + 1 ) % segments;

        var a = GetPoint( i, innerRadius );
        var b = GetPoint( i, outerRadius );
        var c = GetPoint( k, innerRadius );
        var d = GetPoint( k, outerRadius );

        // Two triangles covering the quad between angles i and k.
        points.AddRange( new [] { a, b, c, c, b, d } );
      }

      return points.ToArray();

      vec3 GetPoint( int index, double radius ) {
        return new vec3((float) (cosValues[ index ] * radius), ( float ) ( sinValues[ index ] * radius), 0f);
      }
    }

    public static double AngleBetween( dvec3 lhs, dvec3 rhs ) {
      // Result in radians, 0 to π. A zero-length input divides by zero and yields NaN.
      return Math.Acos( dvec3.Dot( lhs, rhs ) / ( lhs.Length * rhs.Length ) );
    }

    public static mat4 CreateOrientation( vec3 origin, vec3 direction ) {
      // v is perpendicular to direction, and w = direction × v is perpendicular to both. Together
      // with the normalized direction they give three mutually perpendicular axes placed at
      // origin.
      var v = vec3.Cross(GeometryTransformer.Z0LNormalized( direction ), direction);
      var w = vec3.Cross(direction, v);
      return new mat4( v.Normalized, w.Normalized, direction.Normalized, origin );
    }

    public static vec3 GetHitPointOrFallback( SketchupModel scene, vec3 origin, vec3 direction ) {
      var hitPos = scene.RayTest( ( dvec3 ) origin, ( dvec3 ) direction );
      // With no hit, the point is 100 direction lengths from origin; that is 100 units only when
      // direction has unit length.
      return hitPos.HasValue
        ? ( vec3 ) hitPos.Value
        : origin + direction * 100f;
    }
  }
}
