/*
 * Base for commands started by host request events: the handler adds the execution task to the
 * event args, a new executor comes from the injected factory on each request, and any exception
 * goes to the error handler.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad;
using Eltador.Commands;
using Unity;

namespace Eltador.Proxy.Plugin
{
    public abstract class BaseCommand<TExecutor> : Commands.CommandObserver where TExecutor : ICommandExecutor
    {
        [Dependency]
        public Func<TExecutor> ExecutorFactory { get; set; }

        [Dependency]
        public CommandErrorHandler CommandErrorHandler { get; set; }

        /// <summary>
        /// Runs synchronously and returns an already completed task; OnCommandExecuted is skipped
        /// when Execute throws.
        /// </summary>
        protected Task ExecuteAsync()
        {
            try
            {
                ExecutorFactory().Execute();
                OnCommandExecuted();
            }
            catch (Exception e)
            {
                CommandErrorHandler.HandleException(e);
            }
            return Task.FromResult(0);
        }

        protected void OnCommandExecutionRequested(object sender, AsyncEventArgs e)
        {
            e.AddAwaitedTask(ExecuteAsync());
        }
    }

}
