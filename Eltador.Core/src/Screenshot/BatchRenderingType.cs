/*
 * The three kinds of output a batch render can produce.
 */
namespace Eltador.Screenshot
{
    public enum BatchRenderingType
    {
        Images,
        MonoPanoramas,
        StereoPanoramas,
    }
}
