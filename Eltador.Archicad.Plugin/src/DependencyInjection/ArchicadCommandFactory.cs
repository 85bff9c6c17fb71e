/*
 * Resolves command definitions from the container on demand. The command types are registered as
 * transient in the bootstrapper.
 */
using Eltador.Archicad.Plugin.UserInterface.Commands;
using Eltador.Bootstrapping;

namespace Eltador.Archicad.Plugin.DependencyInjection;

public class ArchicadCommandFactory
{
    private readonly IServiceProvider _container;

    public ArchicadCommandFactory(IServiceProvider container)
    {
        _container = container;
    }

    internal TCommand Create<TCommand>()
        where TCommand : CommandDefinition
    {
        return _container.Resolve<TCommand>();
    }
}
