/*
 * Defines the command that opens the custom objects window. The command sets its localized title,
 * help text and icon, and is enabled whenever the host is not blocked. Its nested executor
 * receives a window factory and a view model through its constructor, and on execution asks the
 * factory to create a window for that view model.
 */
using System;
using Eltador.Commands;
using Eltador.Interop.Bridge;
using Eltador.RendererApi.Session;
using Eltador.RubyApi;
using Eltador.Sketchup.Plugin.CustomObjects;
using Eltador.Sketchup.Plugin.DataManagement.DirectoryManagement;
using Eltador.Sketchup.Plugin.DataManagement.ExportedModels;
using Eltador.Sketchup.Plugin.DataManagement.Localization;
using Eltador.Sketchup.Plugin.DataManagement.PathPurposes;
using Eltador.Sketchup.Plugin.SketchUp;

namespace Eltador.Sketchup.Plugin.Commands
{
    /// <exclude />
    public class OpenCustomObjectsWindowCommand : CaptureStateDependentCommand<OpenCustomObjectsWindowCommand.Executor>
    {
        public OpenCustomObjectsWindowCommand()
        {
            Title = Localization.SketchUp.Objects_Title;
            HelpText = Localization.SketchUp.Objects_HelpText;
            IconName = @"Icon.Objects";
        }

        /// <summary>
        /// Availability depends only on IsHostBlocked, with no license or running-state check here.
        /// </summary>
        protected override void SetAvailability(object sender, EventArgs e)
        {
            IsEnabled = !IsHostBlocked;
        }

        public class Executor : CommandExecutor
        {
            private readonly ICustomObjectsWindowViewModel _viewModel;
            private readonly ICustomObjectsWindowFactory _windowFactory;

            public Executor(ICustomObjectsWindowFactory windowFactory, ICustomObjectsWindowViewModel viewModel)
            {
                _windowFactory = windowFactory;
                _viewModel = viewModel;
            }

            public override void Execute()
            {
                // Every execution hands the same view model instance held by this executor to the
                // factory.
                _windowFactory.Create(_viewModel);
            }
        }
    }
}
