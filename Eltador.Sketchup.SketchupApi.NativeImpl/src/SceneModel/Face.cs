/*
 * Wraps a native Face2 as a face element. The back material is wrapped on demand, and the mesh is
 * built from the native face through MeshHelper. Adjacency returns an empty array, and the normal
 * throws NotSupportedException.
 */
using GlmSharp;
using System;

namespace SceneModel
{
    public class Face : SceneObject, IFace, IModelObject, IElement
    {
        private readonly Face2 nativeFace;

        public Face(ModelDocument2 nativeModel, Face2 nativeFace, IEntityCollection host) : base(nativeModel, (DrawingElement)nativeFace, host)
        {
            this.nativeFace = nativeFace;
        }

        public IMaterial BackMaterial
        {
            get
            {
                Material materialRef = nativeFace.BackMaterial;
                // A zero handle means the face has no back material, so the result is null rather
                // than a wrapper around an empty handle.
                if (materialRef.Handle == IntPtr.Zero)
                    return null;

                return new MaterialAdapter(NativeModel, materialRef, null);
            }
        }

        public IMesh Mesh(MeshFlags flags)
        {
            // Each call builds a new MeshGeometry from the native face.
            return new MeshGeometry(MeshHelper.FromFace(nativeFace));
        }

        public IFace[] AdjacentFaces()
        {
            // Returns an empty array rather than null.
            return new IFace[0];
        }

        public dvec3 Normal => throw new NotSupportedException();
    }
}
