/*
 * Base for executors whose whole contract is a parameterless Execute supplied by subclasses.
 */
namespace Eltador.Commands
{
    public abstract class CommandExecutor : ICommandExecutor
    {
        public abstract void Execute();
    }
}
