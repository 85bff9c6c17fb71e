/*
 * A Unity container extension that registers every toolbar command as a named singleton under its
 * id string. It then registers each tool as a named singleton factory that resolves the tool's own
 * command and its mode commands by the same string keys. The factories resolve lazily, so each
 * command only has to be registered before its tool is first resolved. The class also records tool
 * ids in a static dictionary with their first-registration position, and ToolIds yields them
 * sorted by that position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Bootstrapping;
using Eltador.Sollavex.Plugin.Commands;
using Unity;
using Unity.Lifetime;

namespace Eltador.Sollavex.Plugin.Toolbar
{
    internal static class SollavexToolsRegistration
    {
        /// <summary>
        /// Static, so it is shared by every container this class registers into. Each value is the
        /// tool's position in first-registration order.
        /// </summary>
        private static readonly Dictionary<Guid, int> _toolIds = new Dictionary<Guid, int>();

        /// <summary>
        /// With the registration order here, the renderer tool is 0, asset placement is 1 and the
        /// eight standalone tools are 2 to 9.
        /// </summary>
        internal static IEnumerable<Guid> ToolIds => _toolIds.OrderBy(p => p.Value)
                                                             .Select(p => p.Key);

        internal static void RegisterSollavexTools(this IUnityContainer container)
        {
            // Commands are registered first, so the keys the tool factories resolve by already
            // exist.
            RegisterCommands(container);

            RegisterTools(container);
        }

        private static void RegisterTools(IUnityContainer container)
        {
            RegisterTool(container,
                         SollavexToolIds.EltadorRendererCommandsId,
                         SollavexToolIds.EltadorRendererCommandModeIds);

            RegisterTool(container,
                         SollavexToolIds.EltadorAssetPlacementCommandsId,
                         SollavexToolIds.EltadorAssetPlacementCommandModeIds);

            foreach (Guid toolId in SollavexToolIds.EltadorStandaloneToolIds)
            {
                // Standalone tools get an empty mode list, so the manager never raises a refresh
                // for them.
                RegisterTool(container, toolId, Array.Empty<Guid>());
            }
        }

        internal static void RegisterTool(IUnityContainer container, Guid id, params Guid[] modeIds)
        {
            // Each tool is named by its id string, the same string its own command is registered
            // under.
            container.RegisterFactory<SollavexToolDefinition>(
                id.ToString(), 
                c => new SollavexToolDefinition(
                    c.Resolve<ICommand>(id.ToString()),
                    modeIds.Select(modeId => c.Resolve<ICommand>(modeId.ToString()))), 
                new ContainerControlledLifetimeManager());

            // Registering an id again keeps its original position instead of moving it to the end.
            if (_toolIds.ContainsKey(id) == false)
            {
                // The current count becomes the position, so positions run 0, 1, 2 and so on
                // without gaps.
                _toolIds.Add(id, _toolIds.Count);
            }
        }

        private static void RegisterCommands(IUnityContainer container)
        {
            // A tool-level command is registered under the tool's own id, which is the key the
            // tool factory resolves its own command by.
            RegisterCommand<EltadorStandardCommandsTool>(container, SollavexToolIds.EltadorRendererCommandsId);          
            RegisterCommand<StartEltadorCommand>(container, SollavexToolIds.StartEltadorCommandId);
            RegisterCommand<EnableOrDisableCameraSyncCommand>(container, SollavexToolIds.EnableOrDisableCameraSyncCommandId);
            
            RegisterCommand<EltadorAssetPlacementToolCommand>(container, SollavexToolIds.EltadorAssetPlacementCommandsId);           
            RegisterCommand<OpenAssetLibraryBrowserCommand>(container, SollavexToolIds.OpenAssetLibraryBrowserCommandId);
            RegisterCommand<SollavexInsertionModeCommand>(container, SollavexToolIds.SollavexInsertionModeCommandId);

            RegisterCommand<OpenMaterialLibraryDialogCommand>(container, SollavexToolIds.OpenMaterialLibraryDialogCommandId);
            RegisterCommand<OpenMaterialEditorDialogCommand>(container, SollavexToolIds.OpenMaterialEditorDialogCommandId);
            RegisterCommand<OpenUploadManagerCommand>(container, SollavexToolIds.OpenUploadsManagerCommandId);

            RegisterCommand<OpenGeneralSettingsCommand>(container, SollavexToolIds.OpenGeneralSettingsCommandId);
            RegisterCommand<OpenFeedbackCommand>(container, SollavexToolIds.OpenFeedbackCommandId);
            RegisterCommand<OpenAboutCommand>(container, SollavexToolIds.OpenAboutCommandId);
            RegisterCommand<BuyEltadorCommand>(container, SollavexToolIds.BuyEltadorCommandId);
            RegisterCommand<OpenUserAreaCommand>(container, SollavexToolIds.OpenUserAreaCommandId);
        }

        private static void RegisterCommand<T>(IUnityContainer container, Guid id) where T : ICommand
        {
            // Registers under the name id.ToString(), the key RegisterTool resolves commands by.
            container.RegisterInterfaceAndTypeSingleton<ICommand, T>(id.ToString());
        }
    }
}
