namespace Eltador.Commands
{
	/// <summary>
	/// Allows for executing asynchronous commands.
	/// </summary>
	public interface ICommandExecutor
	{
		/// <summary>
		/// Runs the command; returns void, so callers cannot await completion.
		/// </summary>
		void Execute();
	}
}
