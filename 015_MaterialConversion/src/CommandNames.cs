/*
 * Gives each toolbar and panel command a fixed string name and a Guid, and groups the Guids into
 * arrays that pick out sets of commands. The names are compile-time constants built from one
 * prefix. The Guids are read from EmbeddedStrings when the class is first initialized, and the
 * arrays are then filled from those Guids.
 */
using System;

namespace MaterialConversion
{
    /// <summary>
    /// Every name is the prefix plus a suffix, so GeneralSettingsName becomes
    /// "Eltador_GeneralSettings".
    /// </summary>
    public static class CommandNames
    {
        private const String Prefix = "Eltador_";
        public const String RendererCommandsName  = Prefix + "RendererCommands";
        public const String AssetPlacementToolName  = Prefix + "AssetPlacementTool";
        public const String StartEltadorToolName  = Prefix + "StartEltadorTool";
        public const String BuyEltadorName  = Prefix + "BuyEltador";
        public const String EnableCamerasyncName  = Prefix + "EnableCamerasync";
        public const String AboutEltadorName  = Prefix + "AboutEltador";
        public const String AssetLibraryName  = Prefix + "AssetLibrary";
        public const String FeedbackName  = Prefix + "Feedback";
        public const String GeneralSettingsName  = Prefix + "GeneralSettings";
        public const String MaterialEditorName  = Prefix + "MaterialEditor";
        public const String MaterialEditorDialogName  = Prefix + "MaterialEditorDialog";
        public const String SceneManagerName  = Prefix + "SceneManager";
        public const String UploadsManagerName  = Prefix + "UploadsManager";
        public const String SollavexInsertionModeName  = Prefix + "SollavexInsertionMode";

        /// <summary>
        /// Each Id is parsed from the embedded string at its offset during type initialization. If
        /// any string is not in a Guid format, the Guid constructor throws and the whole class
        /// fails to initialize, so none of its names or Ids can be used.
        /// </summary>
        public static readonly Guid RendererCommandsId = new Guid(EmbeddedStrings.ReadString(1377));
        public static readonly Guid AssetPlacementToolId = new Guid(EmbeddedStrings.ReadString(1450));
        public static readonly Guid StartEltadorToolId = new Guid(EmbeddedStrings.ReadString(1523));
        public static readonly Guid BuyEltadorId = new Guid(EmbeddedStrings.ReadString(1596));
        public static readonly Guid EnableCamerasyncId = new Guid(EmbeddedStrings.ReadString(1669));
        public static readonly Guid AboutEltadorId = new Guid(EmbeddedStrings.ReadString(1742));
        public static readonly Guid AssetLibraryId = new Guid(EmbeddedStrings.ReadString(1815));
        public static readonly Guid FeedbackId = new Guid(EmbeddedStrings.ReadString(1888));
        public static readonly Guid GeneralSettingsId = new Guid(EmbeddedStrings.ReadString(1961));
        public static readonly Guid MaterialEditorId = new Guid(EmbeddedStrings.ReadString(2034));
        public static readonly Guid MaterialEditorDialogId = new Guid(EmbeddedStrings.ReadString(2107));
        public static readonly Guid SceneManagerId = new Guid(EmbeddedStrings.ReadString(2180));
        public static readonly Guid UploadsManagerId = new Guid(EmbeddedStrings.ReadString(2253));
        public static readonly Guid SollavexInsertionModeId = new Guid(EmbeddedStrings.ReadString(2326));

        /// <summary>
        /// Static initializers run in textual order, so these arrays must stay below the Id fields.
        /// If they were moved above them, they would capture Guid.Empty instead of the real Ids.
        /// </summary>
        public static readonly Guid[] StartupCommandIds =
        {
            StartEltadorToolId,
            EnableCamerasyncId,
        };
        /// <summary>
        /// An empty array rather than null, so a caller that gets this set loops over nothing.
        /// </summary>
        public static readonly Guid[] NoCommandIds =
        {
        };

        public static readonly Guid[] PanelCommandIds=
        {
            GeneralSettingsId,
            FeedbackId,
            AboutEltadorId,
            BuyEltadorId,
            UploadsManagerId,
        };
    }
}
