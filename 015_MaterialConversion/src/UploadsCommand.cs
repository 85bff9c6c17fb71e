/*
 * Defines a button command that awaits RaiseAsync on the injected notifier when executed; its
 * title, help text and icon are set once in the constructor.
 */
using System.Threading.Tasks;

using Eltador.Localization;

namespace MaterialConversion
{
	public class UploadsCommand : CommandBase
	{
		private readonly AsyncNotifier _browserFacade;

		public UploadsCommand(AsyncNotifier browserFacade) :
			base(CommandNames.UploadsManagerId, EmbeddedStrings.ReadString(3786), CommandKind.Button, false)
		{
			Title = Commands.Uploads_Title;
			HelpText = Commands.Uploads_HelpText;
			IconName = EmbeddedStrings.ReadString(3831);

			_browserFacade = browserFacade;
		}

		protected override async Task ExecuteAsync()
		{
			await _browserFacade.RaiseAsync();
		}
	}
}
