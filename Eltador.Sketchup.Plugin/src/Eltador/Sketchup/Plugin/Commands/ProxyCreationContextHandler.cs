/*
 * Adds a context menu entry for turning a selected proxy component's definition into a proxy bound
 * to a saved .skp file. The constructor builds one command from the UI factory, wires its Execute
 * and CheckAvailability events, and registers a context menu callback. That callback offers the
 * command only when exactly one entity is selected and it is an IProxyComponent. Executing asks
 * the user for a save path and stores it on the definition. It then rebuilds the proxy geometry
 * and writes proxy attributes inside one undoable operation, and finally starts observing the
 * definition.
 */
using System;
using Eltador.Sketchup.Plugin.DefinitionObservation;
using Eltador.Sketchup.Plugin.DefinitionObservation.CadEntityObservers;
using Eltador.Sketchup.Plugin.DefinitionObservation.ModelDefinitionManagement;
using Eltador.Sketchup.Plugin.DefinitionObservation.ModelDefinitionManagement.GeometryDefinitionManagement;
using Eltador.Sketchup.Plugin.SketchUp;
using System.Linq;
using Eltador.Base.Extensions;
using Eltador.Sketchup.Plugin.Bridges;
using Eltador.Sketchup.Plugin.CAD.Conversion;
using Eltador.Sketchup.Plugin.CAD.LiveUpdates;
using Eltador.Sketchup.Plugin.DataAccess.Serialization;
using Eltador.Sketchup.Plugin.DataManagement.Localization;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.Commands
{
    /// <exclude />
    public class ProxyCreationContextHandler
    {
        private readonly ICommand _command;
        private readonly ISketchup _sketchup;
        private readonly IUIFactory _uiFactory;

        private readonly IInteractionProvider _interactionProvider;

        private readonly IProxyAttributesSerializer _proxyAttributesSerializer;
        private readonly IAssetAttributeSerializer _assetAttributeSerializer;

        private readonly IProxyDefinitionObserver _proxyDefinitionObserver;

        public ProxyCreationContextHandler(ISketchup sketchup, IUIFactory uiFactory, IInteractionProvider interactionProvider, IProxyAttributesSerializer proxyAttributesSerializer, IAssetAttributeSerializer assetAttributeSerializer, IProxyDefinitionObserver proxyDefinitionObserver, IAssetManager assetManager)
        {
            _sketchup = sketchup;
            _uiFactory = uiFactory;
            _interactionProvider = interactionProvider;
            _proxyAttributesSerializer = proxyAttributesSerializer;
            _assetAttributeSerializer = assetAttributeSerializer;
            _proxyDefinitionObserver = proxyDefinitionObserver;

            // The command is built once and reused for every context menu. It is created before
            // Register so that OnContextMenu never adds an unset _command.
            _command = CreateCommand();
            Register();
        }

        private ICommand CreateCommand()
        {
            var command = _uiFactory.CreateCommand(Localization.SketchUp.Commands_Proxy_Title);
            command.Execute += (sender, args) => Execute();
            command.CheckAvailability += (sender, args) => CheckAvailability(args);
            return command;
        }

        private void Register()
        {
            _uiFactory.RegisterContextMenu(OnContextMenu);
        }

        private void Execute()
        {
            var api = _sketchup.Api;
            // Single throws unless the selection holds exactly one entity, and the cast throws
            // unless that entity is a proxy component. The context menu only adds the command in
            // that state.
            var proxyComponent = (IProxyComponent)api.Selection.GetAll().Single();
            var currentProxyDefinition = proxyComponent.Definition;

            // The suggested file name is the definition's current path with the exported-model
            // extension appended.
            string initialPath = currentProxyDefinition.Path + Localization.SketchUp.ExportedModels_Extension;
            string newPath = _interactionProvider.GetFileSave(Localization.SketchUp.ExportedModels_Name + @"|*.skp", Localization.SketchUp.Commands_Proxy_Title, initialPath, "", 1);
            // A null or empty result leaves the definition and model untouched.
            if (string.IsNullOrEmpty(newPath))
            {
                return;
            }
            // SetPath runs before, and outside, the undoable operation started below.
            currentProxyDefinition.SetPath(newPath);

            // The two items of the group bounds are read before the geometry changes and are
            // passed to AddBoundingRectangle.
            var dimensions = ((IGroupBoundsDefinition)currentProxyDefinition).GroupBounds;

            // The geometry changes and the attribute write form one operation. On any exception it
            // is aborted and the exception rethrown, so the observer below is not started.
            api.StartOperation(Localization.SketchUp.Commands_Proxy_UndoStep_Name, false);
            try
            {
                ((IProxyGeometryDefinition)currentProxyDefinition).ProxyGeometry.AddFaceHoles(new dvec3[0], new int[0]);
                ((IProxyGeometryDefinition)currentProxyDefinition).ProxyGeometry.AddBoundingRectangle(dimensions.Item1, dimensions.Item2);
                _proxyAttributesSerializer.Write(currentProxyDefinition, newPath);
                api.CommitOperation();
            }
            catch
            {
                api.AbortOperation();
                throw;
            }
            // Observation begins only after CommitOperation has succeeded.
            _proxyDefinitionObserver.Start(currentProxyDefinition);
        }

        private void CheckAvailability(ICommandAvailabilityEventArgs args)
        {
            // Like Execute, this assumes a single selected proxy component, and Single or the cast
            // throws otherwise.
            var selected = ((IProxyComponent) _sketchup.Api.Selection.GetAll().Single()).Definition;
            // A definition that already has proxy attributes, or an asset id other than
            // Guid.Empty, disables the command. Otherwise IsEnabled keeps whatever value the args
            // already held.
            var isProxy = _proxyAttributesSerializer.GetFromDefinition(selected) != null;
            var (definitionId, _) = _assetAttributeSerializer.GetFromDefinition(selected);
            var isAsset = definitionId != Guid.Empty;
            if (isProxy || isAsset)
            {
                args.IsEnabled = false;
            }
        }

        private void OnContextMenu(IContextMenu menu)
        {
            var selection = _sketchup.Api.Selection.GetAll();
            // Selections with zero or several entities add nothing to the menu.
            if (selection.Length != 1)
            {
                return;
            }

            if (selection.Single() is IProxyComponent)
            {
                menu.Add(_command);
            }
        }
    }
}
