/*
 * Adds one ribbon panel and puts three push buttons on it. Each button pairs a host object from
 * the constructor with a command built by the command factory. Panel and button captions come from
 * embedded string keys, and every command is created with AlwaysAvailable as its second type.
 */
using Autodesk.Revit.UI;
using Eltador.Revit.Plugin.Host;

namespace App
{
    public class ButtonRibbonApplication : RibbonPluginBase
    {
        private readonly OpenRenderHost openRenderHost;
        private readonly SecondaryCommands secondaryCommands;
        private readonly ToolCommands toolCommands;

        public ButtonRibbonApplication(
            OpenRenderHost openRenderHost,
            SecondaryCommands secondaryCommands,
            ToolCommands toolCommands)
        {
            this.openRenderHost = openRenderHost;
            this.secondaryCommands = secondaryCommands;
            this.toolCommands = toolCommands;
        }

        public override void RegisterRibbon(
            UIControlledApplication applicationControl,
            ICommandFactory commandFactory)
        {
            RibbonPanel helpTabPanel = applicationControl.CreateRibbonPanel(LookupText, EmbeddedStrings.GetString(8541));

            // The order of these calls sets the order of the buttons on the panel, and each button
            // is backed by its own ResolvingCommand subclass.
            CreateButton(EmbeddedStrings.GetString(8550), openRenderHost, helpTabPanel, commandFactory.CreateCommand(typeof(LaunchCommand), typeof(AlwaysAvailable)));
            CreateButton(EmbeddedStrings.GetString(8575), secondaryCommands, helpTabPanel, commandFactory.CreateCommand(typeof(SecondButtonCommand), typeof(AlwaysAvailable)));
            CreateButton(EmbeddedStrings.GetString(8594), toolCommands, helpTabPanel, commandFactory.CreateCommand(typeof(ThirdButtonCommand), typeof(AlwaysAvailable)));
        }
    }
}
