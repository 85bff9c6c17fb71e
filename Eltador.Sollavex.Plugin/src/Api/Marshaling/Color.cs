/*
 * Holds an RGB colour as bytes for interop: the constructor scales 0–1 doubles by 255 and
 * truncates, and Unmarshal divides by 255.
 */
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    public readonly struct Color
    {
        public readonly byte R;
        public readonly byte G;
        public readonly byte B;
        public readonly byte A;

        public Color(dvec3 col)
        {
            // Truncation loses precision: 0.5 gives 127, which reads back as about 0.498.
            R = (byte)(col.x * 255);
            G = (byte)(col.y * 255);
            B = (byte)(col.z * 255);
            A = 255;
        }

        public dvec3 Unmarshal() => new dvec3(R / 255.0, G / 255.0, B / 255.0);
    }
}
