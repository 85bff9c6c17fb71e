namespace Eltador.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "9.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Help {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Help() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Eltador.Localization.Help", typeof(Help).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Controls_Advanced_Close {
            get {
                return ResourceManager.GetString("Controls.Advanced.Close", resourceCulture);
            }
        }
        
        public static string Controls_Advanced_ContextMenu {
            get {
                return ResourceManager.GetString("Controls.Advanced.ContextMenu", resourceCulture);
            }
        }
        
        public static string Controls_Advanced_Header {
            get {
                return ResourceManager.GetString("Controls.Advanced.Header", resourceCulture);
            }
        }
        
        public static string Controls_Advanced_InitialPositionForCurrentView_HelpText {
            get {
                return ResourceManager.GetString("Controls.Advanced.InitialPositionForCurrentView.HelpText", resourceCulture);
            }
        }
        
        public static string Controls_Advanced_MoveFast {
            get {
                return ResourceManager.GetString("Controls.Advanced.MoveFast", resourceCulture);
            }
        }
        
        public static string Controls_Advanced_MoveFaster {
            get {
                return ResourceManager.GetString("Controls.Advanced.MoveFaster", resourceCulture);
            }
        }
        
        public static string Controls_Advanced_ResetSun {
            get {
                return ResourceManager.GetString("Controls.Advanced.ResetSun", resourceCulture);
            }
        }
        
        public static string Controls_Advanced_SolarAngle {
            get {
                return ResourceManager.GetString("Controls.Advanced.SolarAngle", resourceCulture);
            }
        }
        
        public static string Controls_Advanced_SolarRotation {
            get {
                return ResourceManager.GetString("Controls.Advanced.SolarRotation", resourceCulture);
            }
        }
        
        public static string Controls_Advanced_StandardViews {
            get {
                return ResourceManager.GetString("Controls.Advanced.StandardViews", resourceCulture);
            }
        }
        
        public static string Controls_Advanced_StandardViews_HelpText {
            get {
                return ResourceManager.GetString("Controls.Advanced.StandardViews.HelpText", resourceCulture);
            }
        }
        
        public static string Controls_Basic_FavoriteViewsSwitching {
            get {
                return ResourceManager.GetString("Controls.Basic.FavoriteViewsSwitching", resourceCulture);
            }
        }
        
        public static string Controls_Basic_Fly {
            get {
                return ResourceManager.GetString("Controls.Basic.Fly", resourceCulture);
            }
        }
        
        public static string Controls_Basic_Header {
            get {
                return ResourceManager.GetString("Controls.Basic.Header", resourceCulture);
            }
        }
        
        public static string Controls_Basic_Move {
            get {
                return ResourceManager.GetString("Controls.Basic.Move", resourceCulture);
            }
        }
        
        public static string Controls_Basic_NavigationMode {
            get {
                return ResourceManager.GetString("Controls.Basic.NavigationMode", resourceCulture);
            }
        }
        
        public static string Controls_Basic_NextFavoriteView {
            get {
                return ResourceManager.GetString("Controls.Basic.NextFavoriteView", resourceCulture);
            }
        }
        
        public static string Controls_Basic_Orbit {
            get {
                return ResourceManager.GetString("Controls.Basic.Orbit", resourceCulture);
            }
        }
        
        public static string Controls_Basic_Pan {
            get {
                return ResourceManager.GetString("Controls.Basic.Pan", resourceCulture);
            }
        }
        
        public static string Controls_Basic_PreviousFavoriteView {
            get {
                return ResourceManager.GetString("Controls.Basic.PreviousFavoriteView", resourceCulture);
            }
        }
        
        public static string Controls_Basic_Rotate {
            get {
                return ResourceManager.GetString("Controls.Basic.Rotate", resourceCulture);
            }
        }
        
        public static string Controls_Basic_Teleport {
            get {
                return ResourceManager.GetString("Controls.Basic.Teleport", resourceCulture);
            }
        }
        
        public static string Controls_Basic_TimeOfDay {
            get {
                return ResourceManager.GetString("Controls.Basic.TimeOfDay", resourceCulture);
            }
        }
        
        public static string Controls_Controller_FlyDown {
            get {
                return ResourceManager.GetString("Controls.Controller.FlyDown", resourceCulture);
            }
        }
        
        public static string Controls_Controller_FlyUp {
            get {
                return ResourceManager.GetString("Controls.Controller.FlyUp", resourceCulture);
            }
        }
        
        public static string Controls_Controller_HelpVisibility {
            get {
                return ResourceManager.GetString("Controls.Controller.HelpVisibility", resourceCulture);
            }
        }
        
        public static string Controls_Controller_Midnight {
            get {
                return ResourceManager.GetString("Controls.Controller.Midnight", resourceCulture);
            }
        }
        
        public static string Controls_Controller_Move {
            get {
                return ResourceManager.GetString("Controls.Controller.Move", resourceCulture);
            }
        }
        
        public static string Controls_Controller_NavigationMode {
            get {
                return ResourceManager.GetString("Controls.Controller.NavigationMode", resourceCulture);
            }
        }
        
        public static string Controls_Controller_Noon {
            get {
                return ResourceManager.GetString("Controls.Controller.Noon", resourceCulture);
            }
        }
        
        public static string Controls_Controller_Recenter {
            get {
                return ResourceManager.GetString("Controls.Controller.Recenter", resourceCulture);
            }
        }
        
        public static string Controls_Controller_Rotate {
            get {
                return ResourceManager.GetString("Controls.Controller.Rotate", resourceCulture);
            }
        }
        
        public static string Controls_Controller_TimeOfDay {
            get {
                return ResourceManager.GetString("Controls.Controller.TimeOfDay", resourceCulture);
            }
        }
        
        public static string Controls_Header {
            get {
                return ResourceManager.GetString("Controls.Header", resourceCulture);
            }
        }
        
        public static string FirstSteps_DoNotShowAgain_Text {
            get {
                return ResourceManager.GetString("FirstSteps.DoNotShowAgain.Text", resourceCulture);
            }
        }
        
        public static string FirstSteps_StartEltador_Body {
            get {
                return ResourceManager.GetString("FirstSteps.StartEltador.Body", resourceCulture);
            }
        }
        
        public static string FirstSteps_StartingPoint_Body {
            get {
                return ResourceManager.GetString("FirstSteps.StartingPoint.Body", resourceCulture);
            }
        }
        
        public static string FirstSteps_StartingPoint_Title {
            get {
                return ResourceManager.GetString("FirstSteps.StartingPoint.Title", resourceCulture);
            }
        }
        
        public static string FirstSteps_Subtitle_Text {
            get {
                return ResourceManager.GetString("FirstSteps.Subtitle.Text", resourceCulture);
            }
        }
        
        public static string FirstSteps_Title {
            get {
                return ResourceManager.GetString("FirstSteps.Title", resourceCulture);
            }
        }
        
        public static string FirstSteps_Welcome_Text {
            get {
                return ResourceManager.GetString("FirstSteps.Welcome.Text", resourceCulture);
            }
        }
        
        public static string General_Header {
            get {
                return ResourceManager.GetString("General.Header", resourceCulture);
            }
        }
        
        public static string GetHelp_ChaosAcademy_Header {
            get {
                return ResourceManager.GetString("GetHelp.ChaosAcademy.Header", resourceCulture);
            }
        }
        
        public static string GetHelp_ChaosAcademy_Link {
            get {
                return ResourceManager.GetString("GetHelp.ChaosAcademy.Link", resourceCulture);
            }
        }
        
        public static string GetHelp_ChaosAcademy_Text {
            get {
                return ResourceManager.GetString("GetHelp.ChaosAcademy.Text", resourceCulture);
            }
        }
        
        public static string GetHelp_Community_Header {
            get {
                return ResourceManager.GetString("GetHelp.Community.Header", resourceCulture);
            }
        }
        
        public static string GetHelp_Community_Link {
            get {
                return ResourceManager.GetString("GetHelp.Community.Link", resourceCulture);
            }
        }
        
        public static string GetHelp_Community_Text {
            get {
                return ResourceManager.GetString("GetHelp.Community.Text", resourceCulture);
            }
        }
        
        public static string GetHelp_GetInTouch_Header {
            get {
                return ResourceManager.GetString("GetHelp.GetInTouch.Header", resourceCulture);
            }
        }
        
        public static string GetHelp_GetInTouch_Link {
            get {
                return ResourceManager.GetString("GetHelp.GetInTouch.Link", resourceCulture);
            }
        }
        
        public static string GetHelp_GetInTouch_Text {
            get {
                return ResourceManager.GetString("GetHelp.GetInTouch.Text", resourceCulture);
            }
        }
        
        public static string GetHelp_Header {
            get {
                return ResourceManager.GetString("GetHelp.Header", resourceCulture);
            }
        }
        
        public static string GetHelp_Knowledgebase_Header {
            get {
                return ResourceManager.GetString("GetHelp.Knowledgebase.Header", resourceCulture);
            }
        }
        
        public static string GetHelp_Knowledgebase_Link {
            get {
                return ResourceManager.GetString("GetHelp.Knowledgebase.Link", resourceCulture);
            }
        }
        
        public static string GetHelp_Knowledgebase_Text {
            get {
                return ResourceManager.GetString("GetHelp.Knowledgebase.Text", resourceCulture);
            }
        }
        
        public static string GetHelp_Sidepanel_Header {
            get {
                return ResourceManager.GetString("GetHelp.Sidepanel.Header", resourceCulture);
            }
        }
        
        public static string GetHelp_Sidepanel_Text {
            get {
                return ResourceManager.GetString("GetHelp.Sidepanel.Text", resourceCulture);
            }
        }
        
        public static string GetHelp_SubmitIdea_Header {
            get {
                return ResourceManager.GetString("GetHelp.SubmitIdea.Header", resourceCulture);
            }
        }
        
        public static string GetHelp_SubmitIdea_Link {
            get {
                return ResourceManager.GetString("GetHelp.SubmitIdea.Link", resourceCulture);
            }
        }
        
        public static string GetHelp_SubmitIdea_Text {
            get {
                return ResourceManager.GetString("GetHelp.SubmitIdea.Text", resourceCulture);
            }
        }
        
        public static string HelpPanel_Title {
            get {
                return ResourceManager.GetString("HelpPanel.Title", resourceCulture);
            }
        }
        
        public static string Modes_AssetLibrary_Controls_Delete {
            get {
                return ResourceManager.GetString("Modes.AssetLibrary.Controls.Delete", resourceCulture);
            }
        }
        
        public static string Modes_AssetLibrary_Controls_EscapeKey {
            get {
                return ResourceManager.GetString("Modes.AssetLibrary.Controls.EscapeKey", resourceCulture);
            }
        }
        
        public static string Modes_AssetLibrary_Controls_Limitations_Header {
            get {
                return ResourceManager.GetString("Modes.AssetLibrary.Controls.Limitations.Header", resourceCulture);
            }
        }
        
        public static string Modes_AssetLibrary_Controls_Limitations_Text {
            get {
                return ResourceManager.GetString("Modes.AssetLibrary.Controls.Limitations.Text", resourceCulture);
            }
        }
        
        public static string Modes_AssetLibrary_Controls_MultiPlacement_Text {
            get {
                return ResourceManager.GetString("Modes.AssetLibrary.Controls.MultiPlacement.Text", resourceCulture);
            }
        }
        
        public static string Modes_AssetLibrary_Controls_SelectMultiple {
            get {
                return ResourceManager.GetString("Modes.AssetLibrary.Controls.SelectMultiple", resourceCulture);
            }
        }
        
        public static string Modes_AssetLibrary_Controls_SinglePlacement_Text {
            get {
                return ResourceManager.GetString("Modes.AssetLibrary.Controls.SinglePlacement.Text", resourceCulture);
            }
        }
        
        public static string Modes_AssetLibrary_Controls_Sync_Header {
            get {
                return ResourceManager.GetString("Modes.AssetLibrary.Controls.Sync.Header", resourceCulture);
            }
        }
        
        public static string Modes_AssetLibrary_Controls_Sync_Text {
            get {
                return ResourceManager.GetString("Modes.AssetLibrary.Controls.Sync.Text", resourceCulture);
            }
        }
        
        public static string Modes_AssetLibrary_Controls_Transformation_Header {
            get {
                return ResourceManager.GetString("Modes.AssetLibrary.Controls.Transformation.Header", resourceCulture);
            }
        }
        
        public static string Modes_AssetLibrary_Controls_Transformation_Text {
            get {
                return ResourceManager.GetString("Modes.AssetLibrary.Controls.Transformation.Text", resourceCulture);
            }
        }
        
        public static string Modes_AssetLibrary_Text {
            get {
                return ResourceManager.GetString("Modes.AssetLibrary.Text", resourceCulture);
            }
        }
        
        public static string Modes_Bim_NoUpdates_Header {
            get {
                return ResourceManager.GetString("Modes.Bim.NoUpdates.Header", resourceCulture);
            }
        }
        
        public static string Modes_Bim_NoUpdates_Text {
            get {
                return ResourceManager.GetString("Modes.Bim.NoUpdates.Text", resourceCulture);
            }
        }
        
        public static string Modes_Bim_ReviewOnly_Header {
            get {
                return ResourceManager.GetString("Modes.Bim.ReviewOnly.Header", resourceCulture);
            }
        }
        
        public static string Modes_Bim_ReviewOnly_Text {
            get {
                return ResourceManager.GetString("Modes.Bim.ReviewOnly.Text", resourceCulture);
            }
        }
        
        public static string Modes_Bim_Text {
            get {
                return ResourceManager.GetString("Modes.Bim.Text", resourceCulture);
            }
        }
        
        public static string Modes_Collaboration_BimTrack_Header {
            get {
                return ResourceManager.GetString("Modes.Collaboration.BimTrack.Header", resourceCulture);
            }
        }
        
        public static string Modes_Collaboration_BimTrack_Text {
            get {
                return ResourceManager.GetString("Modes.Collaboration.BimTrack.Text", resourceCulture);
            }
        }
        
        public static string Modes_Collaboration_CreateIssues_Header {
            get {
                return ResourceManager.GetString("Modes.Collaboration.CreateIssues.Header", resourceCulture);
            }
        }
        
        public static string Modes_Collaboration_CreateIssues_Text {
            get {
                return ResourceManager.GetString("Modes.Collaboration.CreateIssues.Text", resourceCulture);
            }
        }
        
        public static string Modes_Collaboration_DescribeIssues_Header {
            get {
                return ResourceManager.GetString("Modes.Collaboration.DescribeIssues.Header", resourceCulture);
            }
        }
        
        public static string Modes_Collaboration_DescribeIssues_Text {
            get {
                return ResourceManager.GetString("Modes.Collaboration.DescribeIssues.Text", resourceCulture);
            }
        }
        
        public static string Modes_Collaboration_Text {
            get {
                return ResourceManager.GetString("Modes.Collaboration.Text", resourceCulture);
            }
        }
        
        public static string Modes_Collaboration_WriteComments_Header {
            get {
                return ResourceManager.GetString("Modes.Collaboration.WriteComments.Header", resourceCulture);
            }
        }
        
        public static string Modes_Collaboration_WriteComments_Text {
            get {
                return ResourceManager.GetString("Modes.Collaboration.WriteComments.Text", resourceCulture);
            }
        }
        
        public static string Modes_Default_Walkthrough_Header {
            get {
                return ResourceManager.GetString("Modes.Default.Walkthrough.Header", resourceCulture);
            }
        }
        
        public static string Modes_Default_Walkthrough_Text {
            get {
                return ResourceManager.GetString("Modes.Default.Walkthrough.Text", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_EnergyPerformanceAnalysisInfoText {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.EnergyPerformanceAnalysisInfoText", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_EnergyPerformanceAnalysisTitle {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.EnergyPerformanceAnalysisTitle", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_FalseColorVisualisationInfoText {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.FalseColorVisualisationInfoText", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_FalseColorVisualisationTitle {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.FalseColorVisualisationTitle", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_GettingStartedInfoText {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.GettingStartedInfoText", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_GettingStartedTitle {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.GettingStartedTitle", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_IESText {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.IESText", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_InformationText {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.InformationText", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_KnowledgeBase_LinkText {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.KnowledgeBase.LinkText", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_LimitationsInfoText {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.LimitationsInfoText", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_LimitationsTitle {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.LimitationsTitle", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_PerformanceMapInfoText {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.PerformanceMapInfoText", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_PerformanceMapTitle {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.PerformanceMapTitle", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_ReferenceAcademyLink {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.ReferenceAcademyLink", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_ReferenceInfoText {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.ReferenceInfoText", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_ReferenceTitle {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.ReferenceTitle", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_SectionToolInfoText {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.SectionToolInfoText", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_SectionToolNote {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.SectionToolNote", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_SectionToolTitle {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.SectionToolTitle", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_SettingsTabInfoText {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.SettingsTabInfoText", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_SettingsTabTitle {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.SettingsTabTitle", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_Text {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.Text", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_ThermalComfortAnalysis_SupportLinkText {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.ThermalComfortAnalysis.SupportLinkText", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_ThermalComfortAnalysisInfoText {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.ThermalComfortAnalysisInfoText", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_ThermalComfortAnalysisNote {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.ThermalComfortAnalysisNote", resourceCulture);
            }
        }
        
        public static string Modes_EnergyPerformance_ThermalComfortAnalysisTitle {
            get {
                return ResourceManager.GetString("Modes.EnergyPerformance.ThermalComfortAnalysisTitle", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_EditableParameters_Color_Header {
            get {
                return ResourceManager.GetString("Modes.LightManagement.EditableParameters.Color.Header", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_EditableParameters_Header {
            get {
                return ResourceManager.GetString("Modes.LightManagement.EditableParameters.Header", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_EditableParameters_Intensity_Header {
            get {
                return ResourceManager.GetString("Modes.LightManagement.EditableParameters.Intensity.Header", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_EditableParameters_Name_Header {
            get {
                return ResourceManager.GetString("Modes.LightManagement.EditableParameters.Name.Header", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_EditableParameters_Name_Text {
            get {
                return ResourceManager.GetString("Modes.LightManagement.EditableParameters.Name.Text", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_EditableParameters_Other_Header {
            get {
                return ResourceManager.GetString("Modes.LightManagement.EditableParameters.Other.Header", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_EditableParameters_Other_Text {
            get {
                return ResourceManager.GetString("Modes.LightManagement.EditableParameters.Other.Text", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_EditableParameters_VisibleInReflections_Header {
            get {
                return ResourceManager.GetString("Modes.LightManagement.EditableParameters.VisibleInReflections.Header", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_EditableParameters_VisibleInReflections_Text {
            get {
                return ResourceManager.GetString("Modes.LightManagement.EditableParameters.VisibleInReflections.Text", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_Features_EditMultipleLights_Header {
            get {
                return ResourceManager.GetString("Modes.LightManagement.Features.EditMultipleLights.Header", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_Features_EditMultipleLights_Text {
            get {
                return ResourceManager.GetString("Modes.LightManagement.Features.EditMultipleLights.Text", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_Features_EditSingleLight_Header {
            get {
                return ResourceManager.GetString("Modes.LightManagement.Features.EditSingleLight.Header", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_Features_EditSingleLight_Text {
            get {
                return ResourceManager.GetString("Modes.LightManagement.Features.EditSingleLight.Text", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_Features_Header {
            get {
                return ResourceManager.GetString("Modes.LightManagement.Features.Header", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_Features_Hide_Header {
            get {
                return ResourceManager.GetString("Modes.LightManagement.Features.Hide.Header", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_Features_Hide_Text {
            get {
                return ResourceManager.GetString("Modes.LightManagement.Features.Hide.Text", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_Features_HideIndicators_Header {
            get {
                return ResourceManager.GetString("Modes.LightManagement.Features.HideIndicators.Header", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_Features_HideIndicators_Text {
            get {
                return ResourceManager.GetString("Modes.LightManagement.Features.HideIndicators.Text", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_Features_Search_Header {
            get {
                return ResourceManager.GetString("Modes.LightManagement.Features.Search.Header", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_Features_Search_Text {
            get {
                return ResourceManager.GetString("Modes.LightManagement.Features.Search.Text", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_LightPresets_Header {
            get {
                return ResourceManager.GetString("Modes.LightManagement.LightPresets.Header", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_LightPresets_Text {
            get {
                return ResourceManager.GetString("Modes.LightManagement.LightPresets.Text", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_Limitations_ArchiCad_Text {
            get {
                return ResourceManager.GetString("Modes.LightManagement.Limitations.ArchiCad.Text", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_Limitations_Header {
            get {
                return ResourceManager.GetString("Modes.LightManagement.Limitations.Header", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_Limitations_SketchUp_Text {
            get {
                return ResourceManager.GetString("Modes.LightManagement.Limitations.SketchUp.Text", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_Reference_Header {
            get {
                return ResourceManager.GetString("Modes.LightManagement.Reference.Header", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_Reference_LinkText {
            get {
                return ResourceManager.GetString("Modes.LightManagement.Reference.LinkText", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_Reference_Text {
            get {
                return ResourceManager.GetString("Modes.LightManagement.Reference.Text", resourceCulture);
            }
        }
        
        public static string Modes_LightManagement_Text {
            get {
                return ResourceManager.GetString("Modes.LightManagement.Text", resourceCulture);
            }
        }
        
        public static string Modes_ModeSpecificControls_Header {
            get {
                return ResourceManager.GetString("Modes.ModeSpecificControls.Header", resourceCulture);
            }
        }
        
        public static string Modes_SiteContext_AddSiteContext_Interactions_Header {
            get {
                return ResourceManager.GetString("Modes.SiteContext.AddSiteContext.Interactions.Header", resourceCulture);
            }
        }
        
        public static string Modes_SiteContext_AddSiteContext_Interactions_Text {
            get {
                return ResourceManager.GetString("Modes.SiteContext.AddSiteContext.Interactions.Text", resourceCulture);
            }
        }
        
        public static string Modes_SiteContext_AddSiteContext_Steps_Text {
            get {
                return ResourceManager.GetString("Modes.SiteContext.AddSiteContext.Steps.Text", resourceCulture);
            }
        }
        
        public static string Modes_SiteContext_AddSiteContext_Title {
            get {
                return ResourceManager.GetString("Modes.SiteContext.AddSiteContext.Title", resourceCulture);
            }
        }
        
        public static string Modes_SiteContext_EditSiteContext_Cancel {
            get {
                return ResourceManager.GetString("Modes.SiteContext.EditSiteContext.Cancel", resourceCulture);
            }
        }
        
        public static string Modes_SiteContext_EditSiteContext_Rotate {
            get {
                return ResourceManager.GetString("Modes.SiteContext.EditSiteContext.Rotate", resourceCulture);
            }
        }
        
        public static string Modes_SiteContext_EditSiteContext_Text {
            get {
                return ResourceManager.GetString("Modes.SiteContext.EditSiteContext.Text", resourceCulture);
            }
        }
        
        public static string Modes_SiteContext_EditSiteContext_Title {
            get {
                return ResourceManager.GetString("Modes.SiteContext.EditSiteContext.Title", resourceCulture);
            }
        }
        
        public static string Modes_SiteContext_EditSiteContext_Translate {
            get {
                return ResourceManager.GetString("Modes.SiteContext.EditSiteContext.Translate", resourceCulture);
            }
        }
        
        public static string Modes_SiteContext_EditSiteContext_TranslateVertical {
            get {
                return ResourceManager.GetString("Modes.SiteContext.EditSiteContext.TranslateVertical", resourceCulture);
            }
        }
        
        public static string Modes_SiteContext_HideNativeSite_Text {
            get {
                return ResourceManager.GetString("Modes.SiteContext.HideNativeSite.Text", resourceCulture);
            }
        }
        
        public static string Modes_SiteContext_HideNativeSite_Title {
            get {
                return ResourceManager.GetString("Modes.SiteContext.HideNativeSite.Title", resourceCulture);
            }
        }
        
        public static string Modes_SiteContext_HideNativeSiteManually_Text {
            get {
                return ResourceManager.GetString("Modes.SiteContext.HideNativeSiteManually.Text", resourceCulture);
            }
        }
        
        public static string Modes_SiteContext_HideOverlappingData_Text {
            get {
                return ResourceManager.GetString("Modes.SiteContext.HideOverlappingData.Text", resourceCulture);
            }
        }
        
        public static string Modes_SiteContext_HideOverlappingData_Title {
            get {
                return ResourceManager.GetString("Modes.SiteContext.HideOverlappingData.Title", resourceCulture);
            }
        }
        
        public static string Modes_SiteContext_Limitations_Text {
            get {
                return ResourceManager.GetString("Modes.SiteContext.Limitations.Text", resourceCulture);
            }
        }
        
        public static string Modes_SiteContext_Limitations_Title {
            get {
                return ResourceManager.GetString("Modes.SiteContext.Limitations.Title", resourceCulture);
            }
        }
        
        public static string Modes_SiteContext_Text {
            get {
                return ResourceManager.GetString("Modes.SiteContext.Text", resourceCulture);
            }
        }
        
        public static string Modes_VideoEditor_Controls_AddKeyframe {
            get {
                return ResourceManager.GetString("Modes.VideoEditor.Controls.AddKeyframe", resourceCulture);
            }
        }
        
        public static string Modes_VideoEditor_Controls_DeleteKeyframe {
            get {
                return ResourceManager.GetString("Modes.VideoEditor.Controls.DeleteKeyframe", resourceCulture);
            }
        }
        
        public static string Modes_VideoEditor_Controls_ExitKeyframe {
            get {
                return ResourceManager.GetString("Modes.VideoEditor.Controls.ExitKeyframe", resourceCulture);
            }
        }
        
        public static string Modes_VideoEditor_Controls_NewPath {
            get {
                return ResourceManager.GetString("Modes.VideoEditor.Controls.NewPath", resourceCulture);
            }
        }
        
        public static string Modes_VideoEditor_Controls_Preview {
            get {
                return ResourceManager.GetString("Modes.VideoEditor.Controls.Preview", resourceCulture);
            }
        }
        
        public static string Modes_VideoEditor_CreatePath_Header {
            get {
                return ResourceManager.GetString("Modes.VideoEditor.CreatePath.Header", resourceCulture);
            }
        }
        
        public static string Modes_VideoEditor_CreatePath_Text {
            get {
                return ResourceManager.GetString("Modes.VideoEditor.CreatePath.Text", resourceCulture);
            }
        }
        
        public static string Modes_VideoEditor_ExportSettings_Header {
            get {
                return ResourceManager.GetString("Modes.VideoEditor.ExportSettings.Header", resourceCulture);
            }
        }
        
        public static string Modes_VideoEditor_ExportSettings_Text {
            get {
                return ResourceManager.GetString("Modes.VideoEditor.ExportSettings.Text", resourceCulture);
            }
        }
        
        public static string Modes_VideoEditor_InspectPath_Header {
            get {
                return ResourceManager.GetString("Modes.VideoEditor.InspectPath.Header", resourceCulture);
            }
        }
        
        public static string Modes_VideoEditor_InspectPath_Text {
            get {
                return ResourceManager.GetString("Modes.VideoEditor.InspectPath.Text", resourceCulture);
            }
        }
        
        public static string Modes_VideoEditor_Keyframes_Header {
            get {
                return ResourceManager.GetString("Modes.VideoEditor.Keyframes.Header", resourceCulture);
            }
        }
        
        public static string Modes_VideoEditor_Keyframes_Text {
            get {
                return ResourceManager.GetString("Modes.VideoEditor.Keyframes.Text", resourceCulture);
            }
        }
        
        public static string Modes_VideoEditor_NoOrtho_Header {
            get {
                return ResourceManager.GetString("Modes.VideoEditor.NoOrtho.Header", resourceCulture);
            }
        }
        
        public static string Modes_VideoEditor_NoOrtho_Text {
            get {
                return ResourceManager.GetString("Modes.VideoEditor.NoOrtho.Text", resourceCulture);
            }
        }
        
        public static string Modes_VideoEditor_Safeframe_Header {
            get {
                return ResourceManager.GetString("Modes.VideoEditor.Safeframe.Header", resourceCulture);
            }
        }
        
        public static string Modes_VideoEditor_Safeframe_Text {
            get {
                return ResourceManager.GetString("Modes.VideoEditor.Safeframe.Text", resourceCulture);
            }
        }
        
        public static string Modes_VideoEditor_Text {
            get {
                return ResourceManager.GetString("Modes.VideoEditor.Text", resourceCulture);
            }
        }
        
        public static string Modes_ViewManagement_CreateView_Header {
            get {
                return ResourceManager.GetString("Modes.ViewManagement.CreateView.Header", resourceCulture);
            }
        }
        
        public static string Modes_ViewManagement_CreateView_Text {
            get {
                return ResourceManager.GetString("Modes.ViewManagement.CreateView.Text", resourceCulture);
            }
        }
        
        public static string Modes_ViewManagement_ExportGeometry_Header {
            get {
                return ResourceManager.GetString("Modes.ViewManagement.ExportGeometry.Header", resourceCulture);
            }
        }
        
        public static string Modes_ViewManagement_ExportGeometry_Text {
            get {
                return ResourceManager.GetString("Modes.ViewManagement.ExportGeometry.Text", resourceCulture);
            }
        }
        
        public static string Modes_ViewManagement_FavoriteViews_Header {
            get {
                return ResourceManager.GetString("Modes.ViewManagement.FavoriteViews.Header", resourceCulture);
            }
        }
        
        public static string Modes_ViewManagement_FavoriteViews_Text {
            get {
                return ResourceManager.GetString("Modes.ViewManagement.FavoriteViews.Text", resourceCulture);
            }
        }
        
        public static string Modes_ViewManagement_Limitations_Header {
            get {
                return ResourceManager.GetString("Modes.ViewManagement.Limitations.Header", resourceCulture);
            }
        }
        
        public static string Modes_ViewManagement_Limitations_Text {
            get {
                return ResourceManager.GetString("Modes.ViewManagement.Limitations.Text", resourceCulture);
            }
        }
        
        public static string Modes_ViewManagement_LinkPresets_Header {
            get {
                return ResourceManager.GetString("Modes.ViewManagement.LinkPresets.Header", resourceCulture);
            }
        }
        
        public static string Modes_ViewManagement_LinkPresets_Text {
            get {
                return ResourceManager.GetString("Modes.ViewManagement.LinkPresets.Text", resourceCulture);
            }
        }
        
        public static string Modes_ViewManagement_LiveEdit_Header {
            get {
                return ResourceManager.GetString("Modes.ViewManagement.LiveEdit.Header", resourceCulture);
            }
        }
        
        public static string Modes_ViewManagement_LiveEdit_ResetChanges_Text {
            get {
                return ResourceManager.GetString("Modes.ViewManagement.LiveEdit.ResetChanges.Text", resourceCulture);
            }
        }
        
        public static string Modes_ViewManagement_LiveEdit_UpdatedProperties_Text {
            get {
                return ResourceManager.GetString("Modes.ViewManagement.LiveEdit.UpdatedProperties.Text", resourceCulture);
            }
        }
        
        public static string Modes_ViewManagement_LiveEdit_UpdatedPropertiesList_Text {
            get {
                return ResourceManager.GetString("Modes.ViewManagement.LiveEdit.UpdatedPropertiesList.Text", resourceCulture);
            }
        }
        
        public static string Modes_ViewManagement_SunPosition_Header {
            get {
                return ResourceManager.GetString("Modes.ViewManagement.SunPosition.Header", resourceCulture);
            }
        }
        
        public static string Modes_ViewManagement_SunPosition_Text {
            get {
                return ResourceManager.GetString("Modes.ViewManagement.SunPosition.Text", resourceCulture);
            }
        }
        
        public static string Navigation_Title {
            get {
                return ResourceManager.GetString("Navigation.Title", resourceCulture);
            }
        }
        
        public static string Toolbar_ApplicationModes_Header {
            get {
                return ResourceManager.GetString("Toolbar.ApplicationModes.Header", resourceCulture);
            }
        }
        
        public static string Toolbar_ApplicationModes_Note {
            get {
                return ResourceManager.GetString("Toolbar.ApplicationModes.Note", resourceCulture);
            }
        }
        
        public static string Toolbar_ApplicationModes_Text {
            get {
                return ResourceManager.GetString("Toolbar.ApplicationModes.Text", resourceCulture);
            }
        }
        
        public static string Toolbar_Header {
            get {
                return ResourceManager.GetString("Toolbar.Header", resourceCulture);
            }
        }
        
        public static string Toolbar_Settings_Header {
            get {
                return ResourceManager.GetString("Toolbar.Settings.Header", resourceCulture);
            }
        }
        
        public static string Toolbar_Settings_Text {
            get {
                return ResourceManager.GetString("Toolbar.Settings.Text", resourceCulture);
            }
        }
        
        public static string Toolbar_Toggles_Header {
            get {
                return ResourceManager.GetString("Toolbar.Toggles.Header", resourceCulture);
            }
        }
        
        public static string Toolbar_Toggles_Text {
            get {
                return ResourceManager.GetString("Toolbar.Toggles.Text", resourceCulture);
            }
        }
    }
}
