using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Renderer.Help
{
    /// <summary>
    /// Shows the first steps window unless the project settings turned it off or the installation suppresses it
    /// (registry value SuppressFirstStepsWindow). "Do not show again" turns it off in the project settings.
    /// </summary>
    public class FirstStepsWindowFactory : WindowFactoryBase<FirstStepsWindow>
    {
        private readonly IProjectSettings _projectSettings;
        private readonly DeploymentSettingsProvider _deploymentSettingsProvider;

        public FirstStepsWindowFactory(IProjectSettings projectSettings, DeploymentSettingsProvider deploymentSettingsProvider)
        {
            _projectSettings = projectSettings;
            _deploymentSettingsProvider = deploymentSettingsProvider;
        }

        public void Show()
        {
            if (!_projectSettings.ShowFirstStepsWindow || _deploymentSettingsProvider.IsFirstStepsWindowSuppressed)
            {
                return;
            }

            CreateAndShow(window => window.AlignToOwner());
        }

        protected override void OnWindowClosed(FirstStepsWindow window)
        {
            if (window.DoNotShowAgain)
            {
                _projectSettings.ShowFirstStepsWindow = false;
                _projectSettings.Save();
            }
        }
    }
}
