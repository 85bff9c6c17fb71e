using System;

namespace Eltador.RendererApi
{
    /// <summary>
    /// FilePath is set separately after construction and is expected to be null while IsUsed is
    /// false.
    /// </summary>
    public class LibraryUsageChangeEventArgs : EventArgs
    {
        public LibraryUsageChangeEventArgs(bool isUsed)
        {
            this.IsUsed = isUsed;
        }

        public bool IsUsed { get; }
        
        /// <summary> Only non-null if <see cref="IsUsed">IsUsed == true</see>.
        /// </summary>
        public string FilePath { get; set; }
    }
}
