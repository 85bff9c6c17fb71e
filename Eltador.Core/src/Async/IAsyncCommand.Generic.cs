using System.Threading.Tasks;
using System.Windows.Input;

namespace Eltador.Async
{
	/// <summary>
	/// Defines a generic asynchronous command.
	/// </summary>
	public interface IAsyncCommand<T> : ICommand
	{
		/// <summary>
		/// Awaitable execution taking a strongly typed parameter instead of object.
		/// </summary>
		Task ExecuteAsync(T parameter);
	}
}
