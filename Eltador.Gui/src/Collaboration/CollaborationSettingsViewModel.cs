using Eltador.Collaboration;
using Eltador.EltadorSettings;

namespace Eltador.Gui.Collaboration
{
	/// <summary>
	/// The collaboration settings edited in the collaboration settings window: the user name shown
	/// on issues and where the document's issues are kept. Changes go straight to the settings.
	/// </summary>
	public class CollaborationSettingsViewModel : ObservableObject
	{
		private readonly ICollaborationSettingsProvider _settingsProvider;

		public CollaborationSettingsViewModel(ICollaborationSettingsProvider settingsProvider)
		{
			_settingsProvider = settingsProvider;
		}

		public string Username
		{
			get => _settingsProvider.Username;
			set
			{
				if (_settingsProvider.Username != value)
				{
					_settingsProvider.Username = value;
					RaisePropertyChanged(nameof(Username));
				}
			}
		}

		public CollaborationIssuesSource IssuesSource
		{
			get => _settingsProvider.DocumentIssuesSource;
			set
			{
				if (_settingsProvider.DocumentIssuesSource != value)
				{
					_settingsProvider.DocumentIssuesSource = value;
					RaisePropertyChanged(nameof(IssuesSource));
				}
			}
		}
	}
}
