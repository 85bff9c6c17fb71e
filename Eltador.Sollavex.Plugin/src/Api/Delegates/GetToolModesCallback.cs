using System;
using System.Runtime.InteropServices;

using nuint = System.UIntPtr;

using Eltador.Sollavex.Plugin.Toolbar;

namespace Eltador.Sollavex.Plugin.Api.Delegates
{
    /// <summary>
    /// The mode array goes through a custom marshaler found by its full type name, so renaming or
    /// moving that class breaks this at runtime; toolModesSize carries the element count.
    /// </summary>
    [UnmanagedFunctionPointer( CallingConvention.StdCall )]
    public delegate void GetToolModesCallback( IntPtr envPtr, // Uses a marshaler class for the custom marshaling; messy, but it works
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Eltador.Sollavex.Plugin.Toolbar.SollavexToolModeDefinitionMarshaler")]
            SollavexToolModeDefinition[] toolModes,
            nuint toolModesSize
    );
}
