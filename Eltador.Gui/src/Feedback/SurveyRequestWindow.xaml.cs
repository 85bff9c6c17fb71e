using System;
using System.Windows;
using System.Windows.Controls;
using Eltador.Gui.Bootstrapping;
using Unity;

namespace Eltador.Gui.Feedback
{
    /// <summary>
    /// Asks a trial user for feedback after a session: taking the survey opens the feedback window and marks the
    /// survey answered; otherwise the chosen reminder delays the next request, or "never" stops them.
    /// </summary>
    public partial class SurveyRequestWindow : InteropWindow
    {
        private IProjectSettings _projectSettings;
        private FeedbackWindowFactory _feedbackWindowFactory;

        /// <summary>
        /// Set when the request was shown, so it is shown once a session at most.
        /// </summary>
        public static bool SurveyWindowShownDuringThisSession { get; set; }

        public SurveyRequestWindow()
        {
            DependencyInjector.InjectDependencies(this);
            InitializeComponent();
        }

        [InjectionMethod]
        public void SetupDependencies(IProjectSettings projectSettings, FeedbackWindowFactory feedbackWindowFactory)
        {
            _projectSettings = projectSettings;
            _feedbackWindowFactory = feedbackWindowFactory;
        }

        private void TakeSurvey_OnClick(object sender, RoutedEventArgs e)
        {
            _projectSettings.SurveyAnswered = true;
            _projectSettings.Save();
            Close();
            _feedbackWindowFactory.Show();
        }

        private void RemindMeAgain_OnClick(object sender, RoutedEventArgs e)
        {
            if (((ComboBoxItem)ReminderOptions.SelectedItem).Tag is string days)
            {
                _projectSettings.SurveySuppressDate = DateTime.UtcNow.AddDays(int.Parse(days));
            }
            else
            {
                _projectSettings.SurveyAnswered = true;
            }
            _projectSettings.Save();
            Close();
        }
    }
}
