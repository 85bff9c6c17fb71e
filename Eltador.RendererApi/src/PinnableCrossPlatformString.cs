/*
 * Stack-only ref struct that stores a string; it exposes nothing beyond its constructor.
 */
using System.Collections.Concurrent;

namespace Eltador.RendererApi
{
    public readonly ref struct PinnableCrossPlatformString
    {
        private readonly string _str;

        public PinnableCrossPlatformString(string str)
        {
            _str = str;
        }
    }
}
