/*
 * Sixteen doubles in sequential order, first digit changing fastest (V00, V10, V20, V30, then
 * V01…), filled by the instance and group transform calls.
 */
namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    public struct SUTransformation
    {
        public double V00;
        public double V10;
        public double V20;
        public double V30;
        public double V01;
        public double V11;
        public double V21;
        public double V31;
        public double V02;
        public double V12;
        public double V22;
        public double V32;
        public double V03;
        public double V13;
        public double V23;
        public double V33;
    }
}
