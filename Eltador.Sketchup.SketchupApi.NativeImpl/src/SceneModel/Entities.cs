/*
 * Wraps a native entities handle and reads its contents through the SketchUp C API. Each Get
 * method makes two native calls in order: the first asks how many faces, groups or instances there
 * are, then an array of that length is allocated and passed to the second call for the native side
 * to fill. The struct holds only the handle, so it is passed by value to every native function,
 * and copies of it refer to the same native collection.
 */
using System;
using System.Runtime.InteropServices;

namespace SceneModel
{
	public struct Entities
	{
		/// <summary>
		/// The only field, so the struct's layout matches the native reference that each imported
		/// function takes as its first argument.
		/// </summary>
		private nint m_handle;

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUEntitiesGetBoundingBox(Entities self, out BoundingBox boundingBox);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUEntitiesGetNumFaces(Entities self, out long count);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUEntitiesGetFaces(Entities self, long count, [Out] Face2[] faces, out long retrievedCount);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUEntitiesGetNumGroups(Entities self, out long count);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUEntitiesGetGroups(Entities self, long count, [Out] NativeReference[] groups, out long retrievedCount);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUEntitiesGetNumInstances(Entities self, out long count);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUEntitiesGetInstances(Entities self, long count, [Out] ComponentInstance[] instances, out long retrievedCount);

		public nint Handle { get => m_handle; set => m_handle = value; }

		public BoundingBox BoundingBox
		{
			get
			{
				SUEntitiesGetBoundingBox(this, out var box);
				return box;
			}
		}

		public Face2[] GetFaces()
		{
			// Example: with 3 faces, count is 3, a three-element array is allocated, and the fill
			// call is told it may write up to 3 handles; with 0 faces an empty array comes back.
			SUEntitiesGetNumFaces(this, out long count);
			var faces = new Face2[count];
			SUEntitiesGetFaces(this, count, faces, out long retrievedCount);
			return faces;
		}

		public NativeReference[] GetGroups()
		{
			// The group count sizes the array, the same way faces are read; the returned elements
			// are group handles for the NativeReference wrapper.
			SUEntitiesGetNumGroups(this, out long count);
			var groups = new NativeReference[count];
			SUEntitiesGetGroups(this, count, groups, out long retrievedCount);
			return groups;
		}

		public ComponentInstance[] GetInstances()
		{
			SUEntitiesGetNumInstances(this, out long count);
			var instances = new ComponentInstance[count];
			SUEntitiesGetInstances(this, count, instances, out long retrievedCount);
			return instances;
		}
	}
}
