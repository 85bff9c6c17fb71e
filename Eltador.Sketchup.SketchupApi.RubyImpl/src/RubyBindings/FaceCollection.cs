/*
 * Exposes a Ruby-side collection object to C# callers: each member calls a Ruby method, looked up
 * by a StringTable id, on Value through the shared interpreter. Ruby results come back as C#
 * wrappers through RubyEntity.WrapEntity or ComponentDefinition, while observers go the other way
 * through ObserverBridge. AddBoundingBoxEdges makes one Ruby call per box edge and gets each end
 * point from GetCorner.
 */
using System;
using System.Runtime.InteropServices;
using Eltador.RubyApi;
using Eltador.Sketchup.SketchupApi;
using GlmSharp;

namespace RubyBindings
{
    internal class FaceCollection : ILayerBase, IFaceCollection
    {
        public FaceCollection(RubyValue impl)
            : base(impl)
        {
        }
        private readonly static RubyId entities_id =
            (RubyId)StringTable.GetString(779);
        public IDeletable[] ToArray()
        {
            // The Ruby result is cast straight to RubyValue[] and each element is wrapped on its
            // own, so the returned array has one wrapper per Ruby element, in the same order.
            return Array.ConvertAll<RubyValue, IDeletable>(
                (RubyValue[])RubyApi.CallMethod(RubyApi.Interpreter, Value, entities_id),
                element => RubyEntity.WrapEntity(element));
        }

        public void AddObserver(IFaceObserver observer)
        {
            // The C# observer is wrapped for the Ruby observer class that ObserverBridge defines,
            // so Ruby callbacks can reach it; the Ruby call's return value is not used.
            RubyValue observer_ = ObserverBridge.WrapObserver(observer);
            RubyValue api = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1607), observer_);
        }

        public void RemoveObserver(IFaceObserver observer)
        {
            RubyValue observer_ = ObserverBridge.WrapObserver(observer);
            RubyValue api = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1632), observer_);
        }

        public void ClearAndAddFaces(vec3[] points, int[] triangleIndices)
        {
            // The argumentless Ruby call runs first; only then is the mesh built from points and
            // triangleIndices passed to the second call.
            RubyValue result = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1663));
            RubyValue api = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1676), MeshObject.CreateMesh(points, triangleIndices));
        }

        public void AddBoundingBoxEdges(dvec3 min, dvec3 max)
        {
            BoundingBox data;
            data.Max = max;
            data.Min = min;

            // Each i from 0 to 7 names one corner: bit 0 selects max x, bit 1 max y and bit 2 max
            // z. An edge is drawn only from a corner's min side of an axis to the max side, so
            // each of the 12 box edges is added once. For example, i = 5 (x and z at max) adds
            // only the y edge, which runs to the all-max corner.
            for (int i = 0; i < 8; i++)
            {
                bool maxX = (i & 1) != 0;
                bool maxY = (i & 2) != 0;
                bool maxZ = (i & 4) != 0;
                RubyValue p0 = GetCorner(maxX, maxY, maxZ, ref data);

                if (!maxX)
                {
                    RubyValue p1 = GetCorner(true, maxY, maxZ, ref data);
                    RubyValue api = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1715), p0, p1);
                }
                if (!maxY)
                {
                    RubyValue p2 = GetCorner(maxX, true, maxZ, ref data);
                    RubyValue api = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1715), p0, p2);
                }
                if (!maxZ)
                {
                    RubyValue p3 = GetCorner(maxX, maxY, true, ref data);
                    RubyValue api = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1715), p0, p3);
                }
            }
        }

        public FaceDefinition ParentDefinition
        {
            get
            {
                RubyValue rb_model = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1585));
                RubyValue rb_parent = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1572));
                // If the parent is the same Ruby object as the model, null is returned; otherwise
                // the parent is wrapped as a ComponentDefinition.
                if (RubyValue.AreSame(rb_parent, rb_model)) { return null; }
                return new ComponentDefinition(rb_parent);
            }
        }
        private static RubyValue GetCorner(bool maxX, bool maxY, bool maxZ, ref BoundingBox data)
        {
            var x = maxX ? data.Max.x : data.Min.x;
            var y = maxY ? data.Max.y : data.Min.y;
            var z = maxZ ? data.Max.z : data.Min.z;
            return VectorConverter.CreatePoint(new dvec3(x, y, z));
        }
        [StructLayout(LayoutKind.Auto)]
        private struct BoundingBox
        {
            public dvec3 Max;
            public dvec3 Min;
        }
    }
}
