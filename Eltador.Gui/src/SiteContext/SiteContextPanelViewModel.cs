using System.ComponentModel;
using System.Threading.Tasks;
using Eltador.RendererApi;
using Eltador.SiteContext;

namespace Eltador.Gui.SiteContext
{
	/// <summary>
	/// The site context panel of the renderer window: the editing tool and translation direction of
	/// the site context controller, and removing the site context after the user confirmed it.
	/// </summary>
	public class SiteContextPanelViewModel : ObservableObject
	{
		private readonly ISiteContextController _siteContextController;
		private readonly RemoveSiteContextPromptFactory _removeSiteContextPromptFactory;

		public SiteContextPanelViewModel(ISiteContextController siteContextController, RemoveSiteContextPromptFactory removeSiteContextPromptFactory)
		{
			_siteContextController = siteContextController;
			_removeSiteContextPromptFactory = removeSiteContextPromptFactory;
			// Weak, so the controller (a singleton) does not keep each panel's view model alive.
			PropertyChangedEventManager.AddHandler(_siteContextController, SiteContextController_OnPropertyChanged, string.Empty);
		}

		public SiteContextInteractionTool ActiveTool => _siteContextController.ActiveTool;

		public GroupTranslationDirection TranslationDirection
		{
			get => _siteContextController.TranslationDirection;
			set => _siteContextController.TranslationDirection = value;
		}

		public bool TrySwitchTool(SiteContextInteractionTool tool) => _siteContextController.TrySwitchTool(tool);

		/// <summary>
		/// Removes the site context once the prompt is answered with Delete; returns whether it was
		/// removed.
		/// </summary>
		public async Task<bool> RemoveSiteContextAsync()
		{
			if (!_removeSiteContextPromptFactory.ShowPrompt())
			{
				return false;
			}

			await _siteContextController.RemoveSiteContextAsync();
			return true;
		}

		private void SiteContextController_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(ISiteContextController.ActiveTool):
					RaisePropertyChanged(nameof(ActiveTool));
					break;
				case nameof(ISiteContextController.TranslationDirection):
					RaisePropertyChanged(nameof(TranslationDirection));
					break;
			}
		}
	}
}
