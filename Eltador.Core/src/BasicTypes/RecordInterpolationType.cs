/*
 * Defines three int-backed interpolation modes, numbered 0 through 2 explicitly.
 */
namespace Eltador.BasicTypes
{
    public enum RecordInterpolationType : int
    {
        LINEAR = 0,
        SMOOTH = 1,
        HANDYCAM = 2
    }
}
