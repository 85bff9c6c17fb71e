using System;

namespace Eltador.Sollavex.Plugin.Toolbar
{
    /// <summary>Contains an overview of all tool IDs.</summary>
    public static class SollavexToolIds
    {
        #region Tool Ids

        /// <summary>
        /// Eltador standard commands 
        /// </summary>
        public static readonly Guid EltadorRendererCommandsId = new Guid("38E785DF-1505-4FBB-8031-08A78EAA466E");

        /// <summary>
        /// Start Eltador Command Id
        /// </summary>
        public static readonly Guid StartEltadorCommandId = new Guid("491AB808-5688-48A6-9986-0864C42E83C4");

        /// <summary>
        /// Toggle Camera Sync Command Id
        /// </summary>
        public static readonly Guid  EnableOrDisableCameraSyncCommandId = new Guid("9321265E-EC05-46CF-B8E5-8BE93E1E10F1");

        /// <summary>
        /// Render Commands 
        /// </summary>
        public static readonly Guid[] EltadorRendererCommandModeIds = { StartEltadorCommandId, EnableOrDisableCameraSyncCommandId };

        /// <summary>
        /// Eltador Asset Placement Commands 
        /// </summary>
        public static readonly Guid EltadorAssetPlacementCommandsId = new Guid("E0457584-86AC-4AAB-9531-243036446BAC");

        /// <summary>
        /// Open Asset Library Command Id
        /// </summary>
        public static readonly Guid OpenAssetLibraryBrowserCommandId = new Guid("5E151AE0-31A1-4491-AAC7-9F45D229E2DA");

        /// <summary>
        /// Sollavex Insertion Mode Id
        /// </summary>
        public static readonly Guid SollavexInsertionModeCommandId = new Guid("DE90C1AF-A4A9-4C9F-8DCB-1670C98798F1");

        /// <summary>
        /// Asset Placement Mode Commands 
        /// </summary>
        public static readonly Guid[] EltadorAssetPlacementCommandModeIds = { OpenAssetLibraryBrowserCommandId, SollavexInsertionModeCommandId };

        /// <summary>
        /// Open Material Library
        /// </summary>
        public static readonly Guid OpenMaterialLibraryDialogCommandId = new Guid("9A6E577C-4C37-444B-ABAC-5638B92F9001");

        /// <summary>
        /// Open Material Editor
        /// </summary>
        public static readonly Guid OpenMaterialEditorDialogCommandId = new Guid("55EA41D9-2E78-4D69-BAEA-2C006438412B");

        /// <summary>
        /// Open Upload Manager
        /// </summary>
        public static readonly Guid OpenUploadsManagerCommandId = new Guid("021978DE-182E-4012-BEED-19CD432931CB");

        /// <summary>
        /// Open General Settings
        /// </summary>
        public static readonly Guid OpenGeneralSettingsCommandId = new Guid("74BF4183-C3E1-4827-BCD6-A35854A56307");

        /// <summary>
        /// Open Feedback
        /// </summary>
        public static readonly Guid OpenFeedbackCommandId = new Guid("5C78B322-E52D-4C74-A614-B248E3FBC14F");

        /// <summary>
        /// Open About
        /// </summary>
        public static readonly Guid OpenAboutCommandId = new Guid("9588AAD3-3180-4D50-AF8F-7992A56BB816");

        /// <summary>
        /// Open Buy Eltador
        /// </summary>
        public static readonly Guid BuyEltadorCommandId = new Guid("F0DDB3EB-67EF-468C-A6C3-E3204AA3C3EB");

        /// <summary>
        /// Open User Area
        /// </summary>
        public static readonly Guid OpenUserAreaCommandId = new Guid("B0BAFE13-0BA2-4426-A750-BAF8CF95DA8D");

        public static readonly Guid SelectTessellationQualityCommandId = new Guid("6C1D2E0B-7F3A-4B58-9E21-3A5D8C4F0B17");

        /// <summary>
        /// The required tool IDs which Vectoworks expects. If they have modes the mode is fixed for these ToolIds (not click-dependent).
        /// See https://developer.sollavex.net/index.php/Menus_and_Layout#Add_More_Tools
        /// </summary>
        public static readonly Guid[] EltadorStandaloneToolIds =
        {
            OpenMaterialLibraryDialogCommandId,
            OpenMaterialEditorDialogCommandId,
            OpenUploadsManagerCommandId,

            OpenGeneralSettingsCommandId,
            OpenFeedbackCommandId,
            OpenAboutCommandId,
            BuyEltadorCommandId,
            OpenUserAreaCommandId
        };

        #endregion Tool Ids

        #region Universal Names

        /// <summary>
        /// Every universal name below starts with this prefix, so changing it renames every tool
        /// and command the host knows by name at once.
        /// </summary>
        private const string UniversalNamePrefix = "Eltador_";

        /// <summary>
        /// Renderer Commands
        /// </summary>
        public const string EltadorRendererCommandsUniversalName = UniversalNamePrefix + "RendererCommands";

        /// <summary>
        /// The Start Eltador Command
        /// </summary>
        public const string StartEltadorCommandUniversalName = UniversalNamePrefix + "StartEltadorTool";

        /// <summary>
        /// Enables or Disables Sollavex Camera Synchronisation
        /// </summary>
        public const string EnableOrDisableCameraSyncCommandUniversalName = UniversalNamePrefix + "EnableCamerasync";

        /// <summary>
        /// Asset Placement Tool
        /// </summary>
        public const string EltadorAssetPlacementCommandsUniversalName = UniversalNamePrefix + "AssetPlacementTool";

        /// <summary>
        /// Opens Asset Library
        /// </summary>
        public const string OpenAssetLibraryBrowserCommandUniversalName = UniversalNamePrefix + "AssetLibrary";

        /// <summary>
        /// Sollavex Insertion Mode
        /// </summary>
        public const string SollavexInsertionModeCommandUniversalName = UniversalNamePrefix + "SollavexInsertionMode";

        /// <summary>
        /// Opens Material Library
        /// </summary>
        public const string OpenMaterialLibraryDialogCommandUniversalName = UniversalNamePrefix + "MaterialLibraryDialog";

        /// <summary>
        /// Opens Material Editor
        /// </summary>
        public const string OpenMaterialEditorDialogCommandUniversalName = UniversalNamePrefix + "MaterialEditorDialog";

        /// <summary>
        /// Opens Upload Manager
        /// </summary>
        public const string OpenUploadsManagerCommandUniversalName = UniversalNamePrefix + "UploadsManager";

        /// <summary>
        /// Opens General Settings
        /// </summary>
        public const string OpenGeneralSettingsCommandUniversalName = UniversalNamePrefix + "GeneralSettings";

        /// <summary>
        /// Opens Feedback
        /// </summary>
        public const string OpenFeedbackCommandUniversalName = UniversalNamePrefix + "Feedback";

        /// <summary>
        /// Opens About Eltador
        /// </summary>
        public const string OpenAboutCommandUniversalName = UniversalNamePrefix + "AboutEltador";

        /// <summary>
        /// Buy Eltador
        /// </summary>
        public const string BuyEltadorCommandUniversalName = UniversalNamePrefix + "BuyEltador";

        /// <summary>
        /// Open User Area
        /// </summary>
        public const string OpenUserAreaCommandUniversalName = UniversalNamePrefix + "UserArea";

        #endregion Universal Names
    }
}
