/*
 * Binds one native entry point that receives a fixed set of user-facing strings in a single struct
 * passed by reference. The struct holds eight char spans named for undo step names, integration
 * menu text, placement help and a palette message, and its constructor assigns them one to one.
 */
using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

public static class NativeLocalizationApi
{
    /// <summary>
    /// The whole set goes across in one call, so this binding cannot update a single string on its
    /// own.
    /// </summary>
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "LocalizationApi_SetNativeLocalization")]
    public static extern void SetNativeLocalization(in LocalizationStrings strings);

    /// <summary>
    /// Structs use sequential layout by default, so the field order is the layout the native side
    /// reads; reordering or inserting fields changes which text lands in which slot.
    /// </summary>
    public readonly struct LocalizationStrings
    {
        public readonly UnmanagedSpan<char> UpdateMaterialUndoName;
        public readonly UnmanagedSpan<char> ImportMaterialUndoName;
        public readonly UnmanagedSpan<char> IntegrationMenuTitle;
        public readonly UnmanagedSpan<char> IntegrationMenuBody;
        public readonly UnmanagedSpan<char> AssetPlacementHelp;
        public readonly UnmanagedSpan<char> PaletteAddedBody;
        public readonly UnmanagedSpan<char> RenameViewUndoStepName;
        public readonly UnmanagedSpan<char> CreateViewUndoStepName;

        /// <summary>
        /// Parameters map onto the fields in the same order, and all eight have the same type, so
        /// swapping two arguments still compiles and silently mislabels text.
        /// </summary>
        public LocalizationStrings(
            UnmanagedSpan<char> updateMaterialUndoName, 
            UnmanagedSpan<char> importMaterialUndoName, 
            UnmanagedSpan<char> integrationMenuTitle, 
            UnmanagedSpan<char> integrationMenuBody,
            UnmanagedSpan<char> assetPlacementHelp,
            UnmanagedSpan<char> paletteAddedBody,
            UnmanagedSpan<char> renameViewUndoStepName,
            UnmanagedSpan<char> createViewUndoStepName)
        {
            UpdateMaterialUndoName = updateMaterialUndoName;
            ImportMaterialUndoName = importMaterialUndoName;
            IntegrationMenuTitle = integrationMenuTitle;
            IntegrationMenuBody = integrationMenuBody;
            AssetPlacementHelp = assetPlacementHelp;
            PaletteAddedBody = paletteAddedBody;
            RenameViewUndoStepName = renameViewUndoStepName;
            CreateViewUndoStepName = createViewUndoStepName;
        }
    }
}
