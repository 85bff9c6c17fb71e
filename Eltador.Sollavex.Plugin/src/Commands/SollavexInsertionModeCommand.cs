/*
 * Internal radio-group command with an empty title, help text and icon. It is explicitly disabled,
 * and its execution returns an already completed task and does nothing.
 */
using Eltador.Sollavex.Plugin.Toolbar;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin.Commands
{
    internal class SollavexInsertionModeCommand : BaseCommand
    {
        public SollavexInsertionModeCommand()
            : base(SollavexToolIds.SollavexInsertionModeCommandId, "Eltador_SollavexInsertionMode", CommandType.Radiogroup)
        {
            Title = string.Empty;
            HelpText = string.Empty;
            IconName = string.Empty;
            IsEnabled = false;
        }

        protected override Task ExecuteAsync()
        {
            return Task.FromResult(0);
        }
    }
}
