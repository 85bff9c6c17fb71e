using System.Threading.Tasks;
using System.Windows.Input;

namespace Eltador.Async
{
	/// <summary>
	/// Defines an asynchronous command.
	/// </summary>
	public interface IAsyncCommand : ICommand
	{
		/// <summary>
		/// Awaitable counterpart of ICommand.Execute, so callers can observe completion and
		/// exceptions.
		/// </summary>
		Task ExecuteAsync();
	}
}
