/*
 * Rhino command that has the injected settings object open its settings dialog, handing that task
 * back to the base command's run logic.
 */
using System.Threading.Tasks;
using Eltador.Rhino.Plugin.Settings;
using Rhino;
using Rhino.Commands;

namespace Eltador.Rhino.Plugin.Commands
{
    public class EltadorOpenGeneralSettingsCommand : EltadorCommonCommand
    {
        private readonly RhinoSettings _settings;

        public EltadorOpenGeneralSettingsCommand(RhinoSettings settings)
        {
            _settings = settings;
        }

        protected override Task RunCoreAsync(RhinoDoc doc, RunMode mode) => _settings.RequestOpenSettingsDialogAsync();

        /// <summary>
        /// The command name Rhino registers is the class name itself.
        /// </summary>
        public override string EnglishName => nameof(EltadorOpenGeneralSettingsCommand);
    }
}
