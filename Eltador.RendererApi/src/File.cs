/*
 * Holds a file's directory and name as two wide-string fields for native calls; the full path, the
 * string form and the existence check all come from combining the two.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Eltador.RendererApi
{
    [Serializable]
	public struct File
	{
		[MarshalAs(UnmanagedType.LPWStr)]
        public string Name;

        [MarshalAs(UnmanagedType.LPWStr)]
		public string Path;

        // ----------------------------------------------------------------------------

		public bool Exists()
		{
			return System.IO.File.Exists(this.FullPath());
		}

		public string FullPath()
		{
			return this.ToString();
		}

		public override string ToString()
		{
			return System.IO.Path.Combine(this.Path, this.Name);
        }
    }
}
