// Stands in for the mesh description of the EltadorVRayConv scene conversion library: the triangle lists
// VrsceneExporter gathers, written by Importer.CreateMesh as a V-Ray GeomStaticMesh.
namespace EltadorVRayConv
{
    public class Mesh
    {
        public ApiVector[] Vertices { get; set; }
        /// <summary>Three vertex indices per triangle.</summary>
        public int[] Faces { get; set; }
        public ApiVector[] Normals { get; set; }
        /// <summary>Three normal indices per triangle.</summary>
        public int[] FacesNormals { get; set; }
        /// <summary>UV channel 0 (z unused).</summary>
        public ApiVector[] UV0 { get; set; }
        /// <summary>Three UV indices per triangle.</summary>
        public int[] FacesUVs { get; set; }
        /// <summary>One material id per triangle.</summary>
        public int[] FacesMtl { get; set; }
    }
}
