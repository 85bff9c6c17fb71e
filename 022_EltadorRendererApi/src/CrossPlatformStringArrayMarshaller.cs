using System.Runtime.InteropServices;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Marshaler shell for string arrays; only the instance lookup and the size and cleanup members
    /// are defined here.
    /// </summary>
    public sealed class CrossPlatformStringArrayMarshaller : ICustomMarshaler
    {
        public static readonly CrossPlatformStringArrayMarshaller DefaultInstance =
            new CrossPlatformStringArrayMarshaller();

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize() => -1;

        /// <summary>
        /// The cookie string is ignored; every call site shares one instance.
        /// </summary>
        public static ICustomMarshaler GetInstance(string c) => DefaultInstance;
    }
}
