/*
 * Toolbar button that takes its title, help text and icon from the string table. Its nested
 * command hands the material editor view model to an injected scene node visitor when executed.
 */
using System.Diagnostics.Contracts;
using GlmSharp;
using Microsoft.Practices.Unity;
using Eltador.Sketchup.Plugin;
using Eltador.Sketchup.Plugin.Export;

namespace LightEditing
{
    public class PrimaryActionButton : CommandBase<PrimaryActionButton.PrimaryAction>
    {
        public PrimaryActionButton(IUnityContainer container)
            : base(container)
        {
            base.Title = StringTable.GetString2(10450);
            base.HelpText = StringTable.GetString2(10485);
            base.IconName = StringTable.GetString2(10544);
        }

        public class PrimaryAction : Command
        {
            private readonly MaterialEditorViewModel viewModel;
            private readonly ISceneNodeVisitor visitor;

            public PrimaryAction(ISceneNodeVisitor visitor, MaterialEditorViewModel viewModel)
            {
                this.visitor = visitor;
                this.viewModel = viewModel;
            }

            /// <summary>
            /// There is no CanExecute override here, so availability is left to the Command base
            /// class.
            /// </summary>
            public override void Execute()
            {
                this.visitor.Visit(viewModel);
            }
        }
    }
}
