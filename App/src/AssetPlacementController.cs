/*
 * Connects placement requests from a placement session to interactive placement in Revit. The
 * constructor subscribes to PlacementRequested, turns away a request while a placement is already
 * running, and otherwise calls PlaceAsset through ApplicationHost.Invoke with the active UI
 * document. PlaceAsset gets or builds a family symbol through FamilySymbolProvider, prompts the
 * user to place it, and reports failures by message and logger. The m_UserIsPlacingAsset flag is
 * the only state shared between the handler and PlaceAsset. Two helpers read the stored asset id
 * back from a symbol and build a placement transform scaled by current height over native height.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Eltador.Assets;
using GlmSharp;

namespace App
{
    public class AssetPlacementController
    {
        #region Custom Types, Enums & Constants

        public const string AssetIdParameterName = "EltadorAssetId";
        public const string NativeAssetHeightParameterName = "EltadorNativeAssetHeight";
        public const string AssetCannotBePlacedMessage = "Asset cannot be placed";

        #endregion
        #region Non-Public Member Fields

        private readonly IPlacementSession m_PlacementSession;
        private readonly FamilySymbolProvider m_FamilySymbolProvider;
        private readonly IRevitApplication m_RevitApplication;
        private readonly ILogger2 m_ErrorReporter;

        /// <summary>
        /// True only while PlaceAsset runs; the PlacementRequested handler reads it to reject
        /// overlapping requests.
        /// </summary>
        private bool m_UserIsPlacingAsset;

        #endregion
        #region Construction & Destruction

        public AssetPlacementController (ApplicationHost ApplicationHost,
                                         IPlacementSession PlacementSession,
                                         FamilySymbolProvider FamilySymbolProvider,
                                         IRevitApplication RevitApplication,
                                         ILogger2 ErrorReporter)
        {
            m_PlacementSession = PlacementSession;
            m_FamilySymbolProvider = FamilySymbolProvider;
            m_RevitApplication = RevitApplication;
            m_ErrorReporter = ErrorReporter;

            m_PlacementSession.PlacementRequested += ( sender, e ) =>
            {
                // A request that arrives mid-placement only shows a message, and
                // SetPlacementHandled is not called for it.
                if( m_UserIsPlacingAsset )
                {
                    m_RevitApplication.ShowMessage( EmbeddedStrings.GetString(23312), EmbeddedStrings.GetString(33677) );
                    return;
                }

                // The work runs in the callback given to ApplicationHost.Invoke, which supplies
                // the UIApplication; with no active document nothing is placed, but the session is
                // still marked handled.
                ApplicationHost.Invoke( uiApp =>
                {
                    UIDocument uiDoc = uiApp.ActiveUIDocument;
                    if( uiDoc != null )
                    {
                        PlaceAsset( uiDoc, e.Definition );
                    }
                    // Always notify the session, even if the asset could not be placed
                    PlacementSession.SetPlacementHandled( true );
                } );
            };
        }

        #endregion

        #region Public Methods

        public void PlaceAsset (UIDocument ActiveUIDocument, AssetDefinition Definition)
        {
            // Set before any work so that a request raised during the placement prompt meets the
            // guard in the handler.
            m_UserIsPlacingAsset = true;
            try
            {
                FamilySymbol FamilySymbol = m_FamilySymbolProvider.GetOrCreateFamilySymbol(ActiveUIDocument.Document, Definition);

                // Revit throws OperationCanceledException when the user cancels this prompt, and
                // the first catch swallows it silently.
                ActiveUIDocument.PromptForFamilyInstancePlacement(FamilySymbol);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            { }
            catch (PluginException ex)
            {
                // A PluginException shows a message without exception text, while the general
                // catch below adds ex.Message; both paths log at Error level.
                m_RevitApplication.ShowMessage(EmbeddedStrings.GetString(23312), String.Format(EmbeddedStrings.GetString(23357), EmbeddedStrings.GetString(23312)));
                LogWriter.LogException(m_ErrorReporter, ex, null, LogLevel.Error);
            } 
            catch (Exception ex)
            {
                m_RevitApplication.ShowMessage(EmbeddedStrings.GetString(23444), String.Format(EmbeddedStrings.GetString(23483), EmbeddedStrings.GetString(23312), ex.Message));
                LogWriter.LogException(m_ErrorReporter, ex, null, LogLevel.Error);
            }
            finally
            {
                // Runs on every exit path, including cancel and errors, so later requests are
                // accepted again.
                m_UserIsPlacingAsset = false;
            }
        }

        public bool TryGetAssetGuid (FamilySymbol FamilySymbol, out Guid Guid)
        {
            string FirstString;

            // Fails when the parameter is missing, has no value, or holds text that is not a GUID.
            if (FamilySymbol.TryGetStringParameter (EmbeddedStrings.GetString(23498), out FirstString))
            {
                if (Guid.TryParse (FirstString, out Guid))
                    return true;
            }

            // Covers the path where the parameter was not found, so the out value is always
            // assigned.
            Guid = Guid.Empty;
            return false;
        }

        public GlmSharp.mat4 GetPlacementTransform (GlmSharp.mat4 Original, FamilySymbol FamilySymbol)
        {
            // Scale factor, for example a family height of 6 ft over a native height of 4 ft gives
            // 1.5; it stays 1.0 when either parameter is missing.
            double FirstDouble = 1.0;

            Parameter PropertyParameter = FamilySymbol.get_Parameter(BuiltInParameter.FAMILY_HEIGHT_PARAM);

            if (PropertyParameter != null)
            {
                Parameter NativeParameter;
                if (FamilySymbol.TryGetParameter (EmbeddedStrings.GetString(23527), out NativeParameter))
                {
                    double PropertyValue = PropertyParameter.AsDouble();
                    double NativeValue = NativeParameter.AsDouble();

                    FirstDouble = PropertyValue / NativeValue;
                }
            }

            // A zero or negative ratio falls back to 1.0, so the asset is placed unscaled.
            if (FirstDouble <= 0)
                FirstDouble = 1.0;

            // The middle matrix is built from X, Z and negated Y, exchanging the Y and Z axes; the
            // scale is rightmost, so for a column vector it is applied first, then the axis
            // change, then Original.
            return Original 
                   * new mat4(vec3.UnitX,
                              vec3.UnitZ,
                              -vec3.UnitY)
                   * mat4.Scale (UnitConverter.ToSingle(FirstDouble));
        }

        #endregion
    }
}
