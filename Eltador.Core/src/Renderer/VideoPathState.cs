/*
 * Three path states; Loading = 0 is the enum's default value.
 */
namespace Eltador.Renderer
{
    public enum VideoPathState
    {
        Loading,
        Clean,
        Modified,
    }
}
