/*
 * Declares one parameterless call that hands out a TypeRepository.
 */
namespace Eltador.EltadorViews
{
    public interface IExternalTypeRepositoryProvider
    {
        TypeRepository GetRepository();
    }
}
