using System;
using Eltador.Gui.Feedback;
using Eltador.Gui.WindowManagement;
using Eltador.License;
using Eltador.RendererApi;

namespace Eltador.Gui.Bootstrapping
{
	/// <summary>
	/// This class handles the upon renderer crash and survey request event to determine if the crash window and survey window should be displayed.
	/// </summary>
	public class ShowCrashWindowOnCrashAndSurveyRequest : ICrashFeedbackHandler
	{
		public ShowCrashWindowOnCrashAndSurveyRequest(
			IEltadorInstance instance,
			IEltadorUiDispatcher eltadorDispatcher,
			IEltadorLicense license,
			IWindowService windowService,
			Func<SurveyRequestWindow> requestWindowCreator,
			IProjectSettings projectSettings,
			IApplicationState applicationState,
			CriticalFeedbackWindowFactory feedbackWindowFactory,
			ILogger logger)
		{
			// A crash window takes priority; the survey is never offered after a run that shows
			// the crash dialog.
			instance.EltadorStopped += (sender, args) =>
			{
				//We check one thing first: Should the crash window be shown? If so, show it
				if (instance.ShouldShowCrashWindow())
				{
					ShowCriticalPopup();
					return;
				}

				//Q: Was everything OK? Was the questionnaire not  answered already? Is it the right time? Has nothing crashed? Everything aligns?
				if (ShouldAskForFeedback())
				{
					// Set before the window is shown so a later stop in the same session cannot
					// prompt again.
					SurveyRequestWindow.SurveyWindowShownDuringThisSession = true;
					//A: Yes: Action! Prompt the user to fill out the feedback form.
					var requestWindow = requestWindowCreator();
					windowService.AddTopmostWindow(requestWindow);
					requestWindow.Show();
				}

				bool ShouldAskForFeedback()
				{
					// Full licences, answered surveys, an exiting application or an earlier prompt
					// this session all skip the survey.
					if (license.IsFull()
						|| projectSettings.SurveyAnswered
						|| SurveyRequestWindow.SurveyWindowShownDuringThisSession
						|| applicationState.HasExited)
					{
						return false;
					}

					// The survey is offered only once the suppression date has passed, compared in
					// UTC.
					return DateTime.UtcNow >= projectSettings.SurveySuppressDate;
				}

				void ShowCriticalPopup()
				{
					// The dialog runs inside the scope where the window service permits modal
					// dialogs; the scope closes once it returns.
					using (windowService.AllowModalDialog()){
						feedbackWindowFactory.ShowCriticalDialog();
					}
				}
			};
		}
	}
}
