namespace RubyInterop
{
    /// <summary>
    /// Wraps over VALUE which is something like a pointer to an external value introduced by Ruby.
    /// </summary>
    internal class NativeTargetObject : NativeStructBase
    {
        public NativeTargetObject(System.IntPtr value)
            : base(value)
        {
        }

        /// <summary>
        /// Returns the pointer-sized word stored 32 bytes into the object; the object's layout is
        /// not checked here.
        /// </summary>
        public System.IntPtr ReadTargetPointer()
        {
            return System.Runtime.InteropServices.Marshal.ReadIntPtr(Value, 32);
        }
    }
}
