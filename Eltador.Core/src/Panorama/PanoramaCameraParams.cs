/*
 * Serializable struct of six floats, x, y, z then roll, pitch, yaw, in declaration order, which is
 * 24 bytes when marshalled.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltador.Panorama
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct PanoramaCameraParams
    {
        public float x;
        public float y;
        public float z;
        public float roll;
        public float pitch;
        public float yaw;
    }
}
