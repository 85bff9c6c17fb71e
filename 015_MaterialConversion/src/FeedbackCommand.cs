/*
 * Button command that awaits NotifyAsync on the event source given to its constructor when
 * executed. Its title, help text and icon are read once from localized command strings.
 */
using System.Threading.Tasks;
using Commands = Eltador.Localization.Commands;

namespace MaterialConversion
{
    public class FeedbackCommand : CommandBase
    {
        private readonly AsyncEventSource feedbackSource;

        public FeedbackCommand(AsyncEventSource source) : base(CommandNames.FeedbackId, "", CommandKind.Button, false)
        {
            Title = Commands.Feedback_Title;
            HelpText = Commands.Feedback_HelpText;
            IconName = Commands.Feedback_IconName;
            feedbackSource = source;
        }

        protected override async Task ExecuteAsync()
        {
            await feedbackSource.NotifyAsync();
        }
    }
}
