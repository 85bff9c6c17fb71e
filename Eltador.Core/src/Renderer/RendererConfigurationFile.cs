/*
 * Two configuration files: SystemPre = 0 and UserPre = 1 by declaration order.
 */
namespace Eltador.Renderer
{
    public enum RendererConfigurationFile
    {
        SystemPre,
        UserPre
    }
}
