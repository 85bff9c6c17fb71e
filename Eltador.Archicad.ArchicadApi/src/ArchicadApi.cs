using System;
using System.Runtime.InteropServices;

namespace Eltador.Archicad.ArchicadApi
{
    [Serializable]
    public struct API_AxonoPars
    {
        public double azimuth;
        public API_SunAngleSettings sunAngSets;
        public short projMod;   /* API_Parallel | API_Axonometry */
        /// <summary>
        /// filler_1 and filler_2 bring the 2-byte projMod up to 8 bytes, so tranmat stays 8-byte
        /// aligned.
        /// </summary>
        public short filler_1;
        public int filler_2;  // alignment padding
        public API_Tranmat tranmat;   /* view transformation matrix */
        public API_Tranmat invtranmat;  /* inverted view transformation matrix */
        /// <summary>
        /// The native struct reserves exactly 8 doubles here, so this array must hold exactly 8
        /// elements before marshaling; a null or shorter array breaks the copy.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public double[] filler_3;  // backward Bufsize compatibility
    };

    [Serializable]
    public struct API_PerspPars
    {
        public double azimuth;    /* azimuth angle of view direction */
        public API_SunAngleSettings sunAngSets;    /* relative position of sun */
        public double viewCone;   /* view cone in degree */
        public double rollAngle;  /* roll angle of the view */
        public double distance;   /* camera - target distance */
        public double cameraZ;  /* Cameraheight */
        public double targetZ;  /* Targetheight */
        [MarshalAs(UnmanagedType.I1)]
        public bool isTwoPointPersp;
        /// <summary>
        /// Together with the 1-byte bool these 7 bytes fill 8, so pos starts on an 8-byte boundary;
        /// the array needs exactly 7 elements.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7, ArraySubType = UnmanagedType.I1)]
        public bool[] filler_0;  // alignment padding
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public double[] filler_1;  // alignment padding, backward SetBufsize compatibility
        public API_Coord pos;  /* position of camera */
        public API_Coord target;  /* position of target */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public double[] filler_2;  // backward Bufsize compatibility
    };



}
