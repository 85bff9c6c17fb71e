/*
 * Native-layout view of the plugin entry arguments. It holds two pointers to null-terminated
 * UTF-16 strings that ToManaged copies into the managed argument type.
 */
using System.Runtime.InteropServices;

namespace Eltador.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public readonly unsafe struct PluginEntryArgs
    {
        private readonly char* _eltadorRootDir;
        private readonly char* _modulePath;

        public Eltador.PluginEntryArgs ToManaged()
        {
            return new Eltador.PluginEntryArgs(new string(_eltadorRootDir), new string(_modulePath));
        }
    }
}
