/*
 * Toolbar button with its own id, text and icon whose execution does nothing; Task.FromResult(0)
 * just hands back an already completed task.
 */
using Eltador.Sollavex.Plugin.Toolbar;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin.Commands
{
    public class EltadorStandardCommandsTool : BaseCommand
    {
        public EltadorStandardCommandsTool()
            : base(SollavexToolIds.EltadorRendererCommandsId, "Eltador_RendererCommands", CommandType.Button)
        {
            Title = Localization.Sollavex.Commands_EltadorStandardCommandsTool_Title;
            HelpText = Localization.Sollavex.Commands_EltadorStandardCommandsTool_HelpText;
            IconName = "eltador_icon.png";
        }

        protected override Task ExecuteAsync()
        {
            return Task.FromResult(0);
        }
    }
}
