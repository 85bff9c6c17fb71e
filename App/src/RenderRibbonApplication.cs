/*
 * Creates one ribbon panel and puts a single button on it that runs RenderStartCommand, with
 * renderCommands as the button's host.
 */
using Autodesk.Revit.UI;
using Eltador.Revit.Plugin.Host;

namespace App
{
    public class RenderRibbonApplication : RibbonPluginBase
    {
        private readonly RenderCommands renderCommands;

        public RenderRibbonApplication(RenderCommands renderCommands)
        {
            this.renderCommands = renderCommands;
        }

        public override void RegisterRibbon(
            UIControlledApplication applicationControl,
            ICommandFactory commandFactory)
        {
            var rp = applicationControl.CreateRibbonPanel(LookupText, EmbeddedStrings.GetString(8396));

            var cmd = commandFactory.CreateCommand(typeof(RenderStartCommand), typeof(AlwaysAvailable));

            // The same embedded string key gives both the panel and its only button their text.
            CreateButton(EmbeddedStrings.GetString(8396), renderCommands, rp, cmd);
        }
    }
}
