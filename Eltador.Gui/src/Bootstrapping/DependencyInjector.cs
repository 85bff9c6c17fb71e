/*
 * Holds one Unity container set by Initialize and lets any object fill its own dependencies by
 * calling InjectDependencies on itself. Initialize must run first.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Unity;

namespace Eltador.Gui.Bootstrapping
{
	public static class DependencyInjector
	{
		[CanBeNull]
		private static IUnityContainer _container;

		public static void Initialize(IUnityContainer container)
		{
			_container = container;
		}

		[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Type is only relevant for compiler")]
		public static void InjectDependencies<T>(this T diObject)
		{
			_container.BuildUp(diObject);
		}
	}
}
