using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    /// <summary>
    /// A UTF-16 string passed by pointer; null stays null.
    /// </summary>
    public readonly struct WStringView
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public readonly string Data;

        public WStringView(string data)
        {
            Data = data;
        }
    }
}
