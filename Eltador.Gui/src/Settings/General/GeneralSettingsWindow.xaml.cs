using System;
using System.Windows;
using System.Windows.Controls;
using Eltador.Gui.WindowManagement;
using Unity;

namespace Eltador.Gui.Settings.General
{
    /// <summary>
    /// The product-wide settings (its DataContext is the project settings): preferences, the network proxy, the
    /// legacy settings import and the host's own tabs. The settings are saved when the window closes.
    /// </summary>
    public partial class GeneralSettingsWindow : InteropWindow
    {
        private IProjectSettings _projectSettings;
        private LegacyImportWindowFactory _legacyImportWindowFactory;

        public GeneralSettingsWindow()
        {
            InitializeComponent();
        }

        [InjectionMethod]
        public void SetupDependencies(IProjectSettings projectSettings, IAdditionalSettingsProvider additionalSettingsProvider,
            LegacyImportWindowFactory legacyImportWindowFactory)
        {
            DataContext = _projectSettings = projectSettings;
            _legacyImportWindowFactory = legacyImportWindowFactory;
            foreach (TabItem tab in additionalSettingsProvider.CreateTabItems(Tabs))
            {
                Tabs.Items.Add(tab);
            }
        }

        public void SelectNetworkTab()
        {
            Tabs.SelectedItem = NetworkTab;
        }

        private void LegacyImport_OnClick(object sender, RoutedEventArgs e)
        {
            _legacyImportWindowFactory.ShowDialog(new OwnerRecord(this));
        }

        /// <summary>
        /// This window as the owner of the import dialog.
        /// </summary>
        private sealed class OwnerRecord : IWindowRecord
        {
            private readonly GeneralSettingsWindow _window;

            public OwnerRecord(GeneralSettingsWindow window)
            {
                _window = window;
            }

            public IntPtr Handle => _window.Handle;

            public Window Window => _window;
        }

        protected override void OnClosed(EventArgs e)
        {
            _projectSettings?.Save();
            base.OnClosed(e);
        }
    }
}
