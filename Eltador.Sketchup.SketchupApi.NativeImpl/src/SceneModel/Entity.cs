/*
 * Wraps a native entity handle and reads its ID and attribute dictionaries through the SketchUp C
 * API; Layer2 and Material reach this struct through their implicit conversions.
 */
using System;
using System.Runtime.InteropServices;

namespace SceneModel
{
	public struct Entity
	{
		private nint m_handle;

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUEntityGetID(Entity entity, out int id);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUEntityGetNumAttributeDictionaries(Entity entity, out long count);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUEntityGetAttributeDictionaries(Entity entity, long count, [Out] AttributeDictionary[] dictionaries, out long retrievedCount);

		[DllImport("SketchUpAPI.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResultCode SUEntityGetAttributeDictionary(Entity entity, string name, out AttributeDictionary dictionary);

		public nint Handle { get => m_handle; set => m_handle = value; }

		public int ID
		{
			get
			{
				// Each read of ID makes a fresh native call, so the value is never cached on the
				// struct.
				SUEntityGetID(this, out int id);
				return id;
			}
		}

		public AttributeDictionary[] GetAttributeDictionaries()
		{
			// The count is read first, so the array passed to the fill call has exactly that many
			// slots; the handles written into it are returned as they are.
			SUEntityGetNumAttributeDictionaries(this, out long count);
			var dictionaries = new AttributeDictionary[count];
			SUEntityGetAttributeDictionaries(this, count, dictionaries, out long retrievedCount);
			return dictionaries;
		}
	}
}
