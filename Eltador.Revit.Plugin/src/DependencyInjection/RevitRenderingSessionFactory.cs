/*
 * Resolves a RevitRenderingSession from the injected IServiceProvider on each call, with the given
 * live viewport passed as a DependencyOverride value.
 */
using Eltador.Bootstrapping;
using Eltador.Revit.Plugin.RenderingSync;
using System;

namespace Eltador.Revit.Plugin.DependencyInjection
{
  public class RevitRenderingSessionFactory
  {
    private readonly IServiceProvider _container;

    public RevitRenderingSessionFactory(IServiceProvider container)
    {
      _container = container;
    }

    public RevitRenderingSession CreateRevitRenderingSession(ISynchronizedLiveViewport liveViewport)
    {
      return _container.Resolve<RevitRenderingSession>(DependencyOverride.Create(liveViewport));
    }
  }
}
