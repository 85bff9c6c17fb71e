/*
 * Contract for running an action or function through a dispatcher and awaiting it.
 */
using System.Threading.Tasks;

namespace Eltador.Sketchup.Plugin
{
	public interface ICadDispatcher
	{
		Task InvokeAsync(System.Action action);
		Task<T> InvokeAsync<T>(System.Func<T> action);
	}
}
