/*
 * Button command whose title and help text come from the Sollavex localization strings and whose
 * icon comes from the command strings. It takes no dependencies.
 */
using System.Threading.Tasks;
using Commands = Eltador.Localization.Commands;
using SollavexStrings = Eltador.Localization.Sollavex;

namespace MaterialConversion
{
    public class StandardCommandsToolCommand : CommandBase
    {
        public StandardCommandsToolCommand() : base(CommandNames.RendererCommandsId, "", CommandKind.Button, false)
        {
            Title = SollavexStrings.Commands_EltadorStandardCommandsTool_Title;
            HelpText = SollavexStrings.Commands_EltadorStandardCommandsTool_HelpText;
            IconName = Commands.EltadorStandardCommands_IconName;
        }

        protected override Task ExecuteAsync()
        {
            // Returns an already completed task, so invoking the command runs no action.
            return Task.FromResult(0);
        }
    }
}
