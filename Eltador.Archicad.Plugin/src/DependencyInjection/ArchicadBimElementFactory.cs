/*
 * Builds ArchicadBimElement instances through the container and supplies, per call, the document
 * and definition that the registrations cannot provide.
 */
using Eltador.Archicad.Plugin.Bim;
using Eltador.Bootstrapping;
using Eltador.Cad.Documents;

namespace Eltador.Archicad.Plugin.DependencyInjection;

public class ArchicadBimElementFactory
{
    private readonly IServiceProvider _container;

    public ArchicadBimElementFactory(IServiceProvider container)
    {
        _container = container;
    }

    /// <summary>
    /// The dispatcher and host API come from container registrations, and only the two arguments
    /// are given as overrides.
    /// </summary>
    public ArchicadBimElement CreateBimElement(ICadDocument document, ArchichadBimElementDefinition archichadBimElementDefinition)
    {
        return _container.Resolve<ArchicadBimElement>(
            DependencyOverride.Create(document),
            DependencyOverride.Create(archichadBimElementDefinition)
        );
    }
}
