/*
 * Builds RevitView instances through the service container, supplying the document and View3D as
 * overrides while the container fills in the remaining constructor dependencies.
 */
using System;
using Autodesk.Revit.DB;
using Eltador.Bootstrapping;
using Eltador.Cad.Documents;

namespace Eltador.Revit.Plugin;

public class RevitViewFactory
{
	private readonly IServiceProvider _container;

	public RevitViewFactory(IServiceProvider container)
	{
		_container = container;
	}

	public RevitView CreateView(ICadDocument document, View3D view3D)
	{
		return _container.Resolve<RevitView>(DependencyOverride.Create(document), DependencyOverride.Create(view3D));
	}
}
