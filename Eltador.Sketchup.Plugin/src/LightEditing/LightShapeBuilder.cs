/*
 * Produces preview geometry and bounds for lights. BuildLightMesh picks a generator by the light's
 * runtime type and returns an indexed triangle mesh as a (vertices, indices) tuple. Spot, IES and
 * fallback sphere sizes come from a doubled base-10 log of luminosity, so they grow slowly with
 * brightness; linear, rectangular and disk lights use their own dimensions instead.
 * BuildLightBounds always sizes its box from luminosity, whatever the mesh used. ExpandVertices
 * flattens an indexed mesh for consumers that take plain triangle lists.
 */
using System;
using System.Linq;
using Eltador.Sketchup.Plugin.Export;
using GlmSharp;

namespace LightEditing
{
    public class LightShapeBuilder
    {
        /// <summary>
        /// Stored in radians because it is only ever passed through Math.Tan, which takes radians.
        /// </summary>
        const double IES_BEAM_ANGLE = 60.0 * Math.PI / 180.0; //beam angle of an IES light

        /// <summary>
        /// Type checks run in order. Any light matching none of them falls back to a sphere sized
        /// by luminosity.
        /// </summary>
        public Tuple<vec3[], int[]> BuildLightMesh(SketchupLight light)
        {
            if (light is SketchupSpotLight)
                return SpotMesh(
                    ((SketchupSpotLight)light).Luminosity,
                    ((SketchupSpotLight)light).BeamAngle
                );
            if (light is SketchupIesLight)
                return IESMesh(
                    ((SketchupIesLight)light).Luminosity,
                    IES_BEAM_ANGLE    
                );
            if (light is SketchupLinearLight)
                return LineMesh(
                    ((SketchupLinearLight)light).Length
                );
            if (light is SketchupRectangularLight)
                return RectMesh(
                    ((SketchupRectangularLight)light).Width,
                    ((SketchupRectangularLight)light).Length
                );
            if (light is SketchupDiskLight)
                return CircleMesh(
                    ((SketchupDiskLight)light).LightSourceRadius
                );

            return SphereMesh(light.Luminosity);
        }

        public BoundsBuilder BuildLightBounds(SketchupLight light)
        {
            var bounds = new BoundsBuilder();
            var radius = (float)LuminosityToRadius(light.Luminosity);
            if (light is SketchupSpotLight)
            {
                // The cone opens from the origin at z = 0 to z = radius, with half-width radius ×
                // tan(beam / 2) at that depth. For example, radius 6 and a 90° beam give half-size
                // 6. This matches the mesh SpotMesh builds.
                var halfSize = (float)(radius * Math.Tan(((SketchupSpotLight)light).BeamAngle / 2.0));
                bounds.AddPoints(new[] { new vec3(-halfSize, -halfSize, 0), new vec3(halfSize, halfSize, radius) });
            }
            else if (light is SketchupIesLight)
            {
                var halfSize = (float)(radius * Math.Tan(IES_BEAM_ANGLE / 2.0));
                bounds.AddPoints(new[] { new vec3(-halfSize, -halfSize, 0), new vec3(halfSize, halfSize, radius) });
            }
            else
            {
                // All other lights, including linear, rectangular and disk lights whose meshes use
                // their own dimensions, get a cube from -radius to +radius on every axis.
                bounds.AddPoints(new[] { new vec3(-radius), new vec3(radius) });
            }
            return bounds;
        }

        private double LuminosityToRadius(double luminosity)
        {
            // For example, luminosity 100 gives radius 4 and 1000 gives 6. Luminosity 1 gives 0,
            // values below 1 give a negative radius, and 0 gives negative infinity.
            return Math.Log10(luminosity) * 2.0;
        }

        //spot light forms a cone
        private Tuple<vec3[], int[]> SpotMesh(double luminosity, double beamAngle)
        {
            var radius = LuminosityToRadius(luminosity);
            var length = radius * Math.Tan(beamAngle / 2.0);
            // ConeMesh takes height first, so the luminosity radius becomes the depth along z and
            // length becomes the radius of the base ring.
            return ConeMesh(radius, length, 16);
        }

        //IES-Light forms a cone too
        private Tuple<vec3[], int[]> IESMesh(double luminosity, double beamAngle)
        {
            var radius = LuminosityToRadius(luminosity);
            var length = radius * Math.Tan(beamAngle / 2.0);
            // The luminosity radius becomes the z height and length becomes the ray length in the
            // plane.
            return CircleSectorMesh(radius, length, 8);
        }

        //line forms a tube
        private Tuple<vec3[], int[]> LineMesh(double length)
        {
            // The tube radius is fixed at 1, and the axis runs along y, centred on the origin.
            return TubeMesh(length, 1, segments: 16);
        }

        //rectangle forms a flat quad
        private Tuple<vec3[], int[]> RectMesh(double width, double length)
        {
            float half_width = (float)width / 2f;
            float half_length = (float)length / 2f;
            var verts = new[]
            {
                new vec3(-half_width, -half_length, 0),
                new vec3(half_width, -half_length, 0),
                new vec3(-half_width, half_length, 0),
                new vec3(half_width, half_length, 0),
            };
            // The vertices form a 2×2 grid in the z = 0 plane. Triangles 0→1→3 and 0→3→2 both wind
            // counter-clockwise seen from +z and split the quad along its 0–3 diagonal.
            var tris = new[]{0, 1, 3, 0, 3, 2};

            return Tuple.Create(verts, tris);
        }

        //circle forms a flat disk
        private Tuple<vec3[], int[]> CircleMesh(double radius)
        {          
            // The size comes straight from the light's source radius, not from luminosity.
            return CreateDiskMesh(radius, segments: 16);
        }

        //sphere light
        private Tuple<vec3[], int[]> SphereMesh(double luminosity)
        {
            var radius = LuminosityToRadius(luminosity);
            return IcosphereMesh(radius);
        }


        //icosphere mesh from base icosahedron shape
        private Tuple<vec3[], int[]> IcosphereMesh(double radius)
        {
            // Here phi is √((5+√5)/2) ≈ 1.902, the distance from the centre to icosahedron vertex
            // (0, 1, golden ratio). Dividing by it and scaling b by the golden ratio ≈ 1.618 puts
            // all twelve vertices exactly at the radius. For example, radius 6 gives a ≈ 3.154 and
            // b ≈ 5.104, and √(a² + b²) = 6.
            double phi = Math.Sqrt((5.0 + Math.Sqrt(5.0)) / 2.0);
            float a = (float)(radius / phi);
            float b = (float)((Math.Sqrt(5.0) + 1.0) / 2.0) * a;

            var verts = new[]
            {
                new vec3(0, a, b), 
                new vec3(0, a, -b),
                new vec3(0, -a, b), 
                new vec3(0, -a, -b), 
                new vec3(a, b, 0), 
                new vec3(a, -b, 0), 
                new vec3(-a, b, 0), 
                new vec3(-a, -b, 0), 
                new vec3(b, 0, a), 
                new vec3(-b, 0, a), 
                new vec3(b, 0, -a), 
                new vec3(-b, 0, -a)
            };

            // The twenty faces are five around vertex 0, ten in the middle band, and five around
            // vertex 3, which is opposite vertex 0. No subdivision is applied, so the sphere is
            // the bare icosahedron.
            int[] tris = new []
            {
                0, 2, 8,
                0, 8, 4,
                0, 4, 6,
                0, 6, 9,
                0, 9, 2,

                2, 5, 8,
                8, 5, 10,
                8, 10, 4,
                4, 10, 1,
                4, 1, 6,
                6, 1, 11,
                6, 11, 9,
                9, 11, 7,
                9, 7, 2,

                2, 7, 5,
                3, 5, 7,
                3, 7, 11,
                3, 11, 1,
                3, 1, 10,
                3, 10, 5
            };

            return Tuple.Create(verts, tris);
        }


        #region mesh implementations

        //cone fan with its tip at the origin, 1+segments verts needed
        private Tuple<vec3[], int[]> ConeMesh(double height, double radius, int segments)
        {
            // Vertex 0 is the tip and vertices 1..segments ring the base at z = height; the base
            // is left open. The third index wraps back to vertex 1: with 16 segments, i = 15 gives
            // triangle (0, 16, 1).
            var verts = new vec3[segments + 1];
            var tris = new int[segments * 3];

            verts[0] = vec3.Zero;

            for (var i = 0; i < segments; i++)
            {
                var angle = 2.0 * i * Math.PI / segments;

                verts[i + 1] = new vec3((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius), (float)height);

                tris[i * 3 + 0] = 0;
                tris[i * 3 + 1] = i + 1;
                tris[i * 3 + 2] = (i + 1) % segments + 1;
            }

            return Tuple.Create(verts, tris);
        }

        //fan from the origin with alternating ray lengths, 2*segments+1 verts needed
        private Tuple<vec3[], int[]> CircleSectorMesh(double radiusA, double radiusB, int segments)
        {
            // Each wedge gets its own two rim vertices, with none shared, and spans only half of
            // its 2π/segments slot, so wedges alternate with gaps. With 8 segments, wedge 0 covers
            // 0°–22.5° and wedge 1 covers 45°–67.5°.
            var verts = new vec3[2 * segments + 1];
            var tris = new int[segments * 3];

            verts[0] = vec3.Zero;

            for (var i = 0; i < segments; i++)
            {
                var angleA = 2.0 * i * Math.PI / segments;
                var angleB = (2.0 * i + 1) * Math.PI / segments;
                // Odd wedges are scaled to 0.75 as whole vectors, so both their ray length and
                // their z height shrink.
                var three_quarter = i % 2 == 0 ? 1.0f : 0.75f;

                verts[2 * i + 1] = new vec3((float)(Math.Cos(angleA) * radiusB), (float)(Math.Sin(angleA) * radiusB), (float)radiusA) * three_quarter;
                verts[2 * i + 2] = new vec3((float)(Math.Cos(angleB) * radiusB), (float)(Math.Sin(angleB) * radiusB), (float)radiusA) * three_quarter;

                tris[i * 3 + 0] = 0;
                tris[i * 3 + 1] = 2 * i + 1;
                tris[i * 3 + 2] = 2 * i + 2;
            }

            return Tuple.Create(verts, tris);
        }

        //circular spot mesh, 1+segments verts needed
        public Tuple<vec3[], int[]> CreateDiskMesh(double radius, int segments)
        {
            // Unlike ConeMesh, the centre is the last vertex (index segments) and the rim uses
            // 0..segments-1. With 16 segments, i = 15 wraps to triangle (16, 15, 0).
            var verts = new vec3[segments + 1];
            var tris = new int[segments * 3];
            int vertsC = verts.Length - 1; //center of the disk
            verts[vertsC] = new vec3(0, 0, 0);

            for (var i = 0; i < segments; i++)
            {
                double angleA = 2.0 * i * Math.PI / segments;
                float x = (float)(Math.Cos(angleA) * radius);
                float y = (float)(Math.Sin(angleA) * radius);
                int nextIndex = (i+1)% vertsC;
                verts[i] = new vec3(x, y, 0);

                tris[3 * i] = vertsC;
                tris[3 * i + 1] = i;
                tris[3 * i + 2] = nextIndex;
            }

            return Tuple.Create(verts, tris);
        }

        //tube with 2*segments+2 verts
        private Tuple<vec3[], int[]> TubeMesh(double length, double radius, int segments)
        {
            float half_length = (float)length / 2f;
            var verts = new vec3[2 + segments * 2];
            var tris = new int[segments * 12];
            // Ring vertices come in pairs: 2i at y = -half_length and 2i+1 at +half_length. The
            // two cap centres sit after them at range_v and range_v+1.
            int range_v = verts.Length - 2;
            verts[range_v] = new vec3(0, -half_length, 0); //point at start of the tube
            verts[range_v+1] = new vec3(0, half_length, 0); //point at the end of the tube

            for (var i = 0; i < segments; i++)
            {
                var angle = 2.0 * i * Math.PI / segments;
                int indexA = i * 2;
                // This is the top vertex of the next pair, wrapping to vertex 1 after the last
                // segment. With 16 segments, range_v is 32, and i = 15 gives indexB 33 % 32 = 1
                // and next bottom 32 % 32 = 0.
                int indexB = (2 * (i + 1) + 1) % (range_v);
                verts[indexA] = new vec3((float)(Math.Cos(angle) * radius), -half_length, (float)(Math.Sin(angle) * radius));
                verts[indexA + 1] = new vec3((float)(Math.Cos(angle) * radius), half_length, (float)(Math.Sin(angle) * radius));

                // Each segment writes twelve indices: a bottom cap triangle, a top cap triangle,
                // and two triangles for the side quad.
                tris[i * 12] = range_v + 0;
                tris[i * 12 + 1] = indexA;
                tris[i * 12 + 2] = 2 * (i + 1) % range_v;

                tris[i * 12 + 3] = range_v + 1;
                tris[i * 12 + 4] = indexB;
                tris[i * 12 + 5] = indexA + 1;

                tris[i * 12 + 6] = indexA;
                tris[i * 12 + 7] = indexA + 1;
                tris[i * 12 + 8] = indexB;

                tris[i * 12 + 9] = indexA;
                tris[i * 12 + 10] = indexB;
                tris[i * 12 + 11] = 2 * (i + 1) % range_v;
            }

            return Tuple.Create(verts, tris);
        }

        #endregion mesh implementations
        public GlmSharp.vec3[] ExpandVertices(Tuple<vec3[], int[]> mesh)
        {
            // Indices are looked up in order, giving three vertices per triangle with shared
            // vertices repeated. An index outside the vertex array throws
            // IndexOutOfRangeException.
            return Array.ConvertAll(mesh.Item2, i => mesh.Item1[i]);
        }
    }
}
