namespace RendererInterop
{
    /// <summary>
    /// Result callbacks handed to the renderer; <see cref="UnmanagedCallbacks"/> keeps them alive
    /// until their one call.
    /// </summary>
    public static class NativeApi
    {
        public delegate void ResultHandler(int result);

        public delegate void ResultWithPathHandler(int result, string tempPath);
    }
}
