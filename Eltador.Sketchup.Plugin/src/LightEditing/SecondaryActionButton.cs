/*
 * Toolbar button that takes its title, help text and icon from the string table. Its nested
 * command hands the scene view model to an injected mesh visitor when executed.
 */
using System.Diagnostics.Contracts;
using GlmSharp;
using Microsoft.Practices.Unity;
using Eltador.Sketchup.Plugin;
using Eltador.Sketchup.Plugin.Export;

namespace LightEditing
{
    public class SecondaryActionButton : CommandBase<SecondaryActionButton.SecondaryAction>
    {
        public SecondaryActionButton(IUnityContainer container)
            : base(container)
        {
            base.Title = StringTable.GetString2(10583);
            base.HelpText = StringTable.GetString2(10614);
            base.IconName = StringTable.GetString2(10711);
        }

        public class SecondaryAction : Command
        {
            private readonly SceneViewModel viewModel;
            private readonly IMeshVisitor visitor;

            public SecondaryAction(IMeshVisitor visitor, SceneViewModel viewModel)
            {
                this.visitor = visitor;
                this.viewModel = viewModel;
            }

            /// <summary>
            /// There is no CanExecute override, so availability comes from the Command base class.
            /// </summary>
            public override void Execute()
            {
                this.visitor.Visit(viewModel);
            }
        }
    }
}
