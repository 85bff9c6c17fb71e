using System;
using System.Globalization;
using System.Windows;
using Eltador.CustomAssetEditor.Bootstrapping;
using Eltador.CustomAssetEditor.Settings;
using Unity;

namespace Eltador.CustomAssetEditor
{
    /// <summary>
    /// The editor application: parses the command line, builds the container through the Bootstrapper and shows the
    /// main window. 054's launcher starts it with <see cref="RunFromLauncher"/>.
    /// </summary>
    public class App : Application
    {
        public static void RunFromLauncher()
        {
            new App().Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            CommandLineOptions options;
            try
            {
                options = CommandLineOptions.Parse(e.Args);
            }
            catch (ArgumentException ex)
            {
                // A bad argument is shown as the editor shows its other errors, and the program ends.
                MessageBox.Show(ex.Message, Eltador.ContentTooling.Localization.CustomAssetEditor.Title_Text, MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown(1);
                return;
            }

            if (options.Language != null)
            {
                CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentUICulture = options.Language;
            }

            // RegisterTypes captures this (the UI) thread's dispatcher.
            var container = new UnityContainer();
            container.RegisterInstance<ICommandLineOptions>(options);
            Bootstrapper.RegisterTypes(container);
            Bootstrapper.Initialize(container);

            if (options.PrintOutputDirectory)
            {
                Console.WriteLine(container.Resolve<ISettingsManager>().Load().OutputDirectory);
                Shutdown();
                return;
            }

            container.Resolve<MainWindowFactory>().Show();
        }
    }
}
