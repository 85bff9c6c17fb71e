namespace Eltador.ContentTooling.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Common {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Common() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Eltador.ContentTooling.Localization.Common", typeof(Common).Assembly);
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
        
        public static string Add_Button {
            get {
                return ResourceManager.GetString("Add.Button", resourceCulture);
            }
        }
        
        public static string AddingCategory_Text {
            get {
                return ResourceManager.GetString("AddingCategory.Text", resourceCulture);
            }
        }
        
        public static string Asset_Category_Name {
            get {
                return ResourceManager.GetString("Asset.Category.Name", resourceCulture);
            }
        }
        
        public static string Cancel_Button_Text {
            get {
                return ResourceManager.GetString("Cancel.Button.Text", resourceCulture);
            }
        }
        
        public static string Categories_Title {
            get {
                return ResourceManager.GetString("Categories.Title", resourceCulture);
            }
        }
        
        public static string Categories_Uncategorized_Name {
            get {
                return ResourceManager.GetString("Categories.Uncategorized.Name", resourceCulture);
            }
        }
        
        public static string Category_All_Name {
            get {
                return ResourceManager.GetString("Category.All.Name", resourceCulture);
            }
        }
        
        public static string Close_Button {
            get {
                return ResourceManager.GetString("Close.Button", resourceCulture);
            }
        }
        
        public static string Collision_Link {
            get {
                return ResourceManager.GetString("Collision.Link", resourceCulture);
            }
        }
        
        public static string Collision_Show {
            get {
                return ResourceManager.GetString("Collision.Show", resourceCulture);
            }
        }
        
        public static string Collision_Title {
            get {
                return ResourceManager.GetString("Collision.Title", resourceCulture);
            }
        }
        
        public static string Collision_Unlink {
            get {
                return ResourceManager.GetString("Collision.Unlink", resourceCulture);
            }
        }
        
        public static string Comment_Info_Text {
            get {
                return ResourceManager.GetString("Comment.Info.Text", resourceCulture);
            }
        }
        
        public static string Confirm_Button_Text {
            get {
                return ResourceManager.GetString("Confirm.Button.Text", resourceCulture);
            }
        }
        
        public static string ContentType_Assets_Title {
            get {
                return ResourceManager.GetString("ContentType.Assets.Title", resourceCulture);
            }
        }
        
        public static string ContentType_Materials_Title {
            get {
                return ResourceManager.GetString("ContentType.Materials.Title", resourceCulture);
            }
        }
        
        public static string Conversion_Error_Text {
            get {
                return ResourceManager.GetString("Conversion.Error.Text", resourceCulture);
            }
        }
        
        public static string Delete_Button {
            get {
                return ResourceManager.GetString("Delete.Button", resourceCulture);
            }
        }
        
        public static string DiscardChanges_Button {
            get {
                return ResourceManager.GetString("DiscardChanges.Button", resourceCulture);
            }
        }
        
        public static string DiscardChanges_Info_Text {
            get {
                return ResourceManager.GetString("DiscardChanges.Info.Text", resourceCulture);
            }
        }
        
        public static string Edit_Button_Text {
            get {
                return ResourceManager.GetString("Edit.Button.Text", resourceCulture);
            }
        }
        
        public static string Errors_Title {
            get {
                return ResourceManager.GetString("Errors.Title", resourceCulture);
            }
        }
        
        public static string Export_Button {
            get {
                return ResourceManager.GetString("Export.Button", resourceCulture);
            }
        }
        
        public static string Import_Button {
            get {
                return ResourceManager.GetString("Import.Button", resourceCulture);
            }
        }
        
        public static string Import_MaterialOverwritePrompt_Body {
            get {
                return ResourceManager.GetString("Import.MaterialOverwritePrompt.Body", resourceCulture);
            }
        }
        
        public static string Import_MaterialOverwritePrompt_KeepExistingButton {
            get {
                return ResourceManager.GetString("Import.MaterialOverwritePrompt.KeepExistingButton", resourceCulture);
            }
        }
        
        public static string Import_MaterialOverwritePrompt_MatchingMaterialsLabel {
            get {
                return ResourceManager.GetString("Import.MaterialOverwritePrompt.MatchingMaterialsLabel", resourceCulture);
            }
        }
        
        public static string Import_MaterialOverwritePrompt_ReplaceButton {
            get {
                return ResourceManager.GetString("Import.MaterialOverwritePrompt.ReplaceButton", resourceCulture);
            }
        }
        
        public static string Import_MaterialOverwritePrompt_Title {
            get {
                return ResourceManager.GetString("Import.MaterialOverwritePrompt.Title", resourceCulture);
            }
        }
        
        public static string Import_ModelFiles_Name {
            get {
                return ResourceManager.GetString("Import.ModelFiles.Name", resourceCulture);
            }
        }
        
        public static string ImportMaterial_Error_CorrupData_Body {
            get {
                return ResourceManager.GetString("ImportMaterial.Error.CorrupData.Body", resourceCulture);
            }
        }
        
        public static string ImportMaterial_Error_Title {
            get {
                return ResourceManager.GetString("ImportMaterial.Error.Title", resourceCulture);
            }
        }
        
        public static string ImportModel_Error_Body {
            get {
                return ResourceManager.GetString("ImportModel.Error.Body", resourceCulture);
            }
        }
        
        public static string ImportModel_Error_Title {
            get {
                return ResourceManager.GetString("ImportModel.Error.Title", resourceCulture);
            }
        }
        
        public static string Materials_Disabled_NoMaterials {
            get {
                return ResourceManager.GetString("Materials.Disabled.NoMaterials", resourceCulture);
            }
        }
        
        public static string Materials_Disabled_NoMaterialSelected {
            get {
                return ResourceManager.GetString("Materials.Disabled.NoMaterialSelected", resourceCulture);
            }
        }
        
        public static string Materials_EncryptCheckbox_Text {
            get {
                return ResourceManager.GetString("Materials.EncryptCheckbox.Text", resourceCulture);
            }
        }
        
        public static string Materials_Title {
            get {
                return ResourceManager.GetString("Materials.Title", resourceCulture);
            }
        }
        
        public static string ModelPreview_Title {
            get {
                return ResourceManager.GetString("ModelPreview.Title", resourceCulture);
            }
        }
        
        public static string Move_Button {
            get {
                return ResourceManager.GetString("Move.Button", resourceCulture);
            }
        }
        
        public static string NoAttachments_Text {
            get {
                return ResourceManager.GetString("NoAttachments.Text", resourceCulture);
            }
        }
        
        public static string Ok_Button_Text {
            get {
                return ResourceManager.GetString("Ok.Button.Text", resourceCulture);
            }
        }
        
        public static string Refreshing_Name {
            get {
                return ResourceManager.GetString("Refreshing.Name", resourceCulture);
            }
        }
        
        public static string Remove_Button {
            get {
                return ResourceManager.GetString("Remove.Button", resourceCulture);
            }
        }
        
        public static string RendererMessage_Loading_Text {
            get {
                return ResourceManager.GetString("RendererMessage.Loading.Text", resourceCulture);
            }
        }
        
        public static string RendererMessage_LoadingFailed_Text {
            get {
                return ResourceManager.GetString("RendererMessage.LoadingFailed.Text", resourceCulture);
            }
        }
        
        public static string RendererMessage_NoModel_Text {
            get {
                return ResourceManager.GetString("RendererMessage.NoModel.Text", resourceCulture);
            }
        }
        
        public static string SaveChangesAndExport_Body {
            get {
                return ResourceManager.GetString("SaveChangesAndExport.Body", resourceCulture);
            }
        }
        
        public static string SaveChangesAndExport_Button {
            get {
                return ResourceManager.GetString("SaveChangesAndExport.Button", resourceCulture);
            }
        }
        
        public static string Scale_NotPositiveError_Name {
            get {
                return ResourceManager.GetString("Scale.NotPositiveError.Name", resourceCulture);
            }
        }
        
        public static string Scaling_Title {
            get {
                return ResourceManager.GetString("Scaling.Title", resourceCulture);
            }
        }
        
        public static string Search_Name {
            get {
                return ResourceManager.GetString("Search.Name", resourceCulture);
            }
        }
        
        public static string Successful_Text {
            get {
                return ResourceManager.GetString("Successful.Text", resourceCulture);
            }
        }
        
        public static string Thumbnail_CreateButton_Help {
            get {
                return ResourceManager.GetString("Thumbnail.CreateButton.Help", resourceCulture);
            }
        }
        
        public static string Thumbnail_CreateError_Body {
            get {
                return ResourceManager.GetString("Thumbnail.CreateError.Body", resourceCulture);
            }
        }
        
        public static string Thumbnail_Error_Title {
            get {
                return ResourceManager.GetString("Thumbnail.Error.Title", resourceCulture);
            }
        }
        
        public static string Thumbnail_GoToPositionButton_Help {
            get {
                return ResourceManager.GetString("Thumbnail.GoToPositionButton.Help", resourceCulture);
            }
        }
        
        public static string Thumbnail_GoToPositionError_Body {
            get {
                return ResourceManager.GetString("Thumbnail.GoToPositionError.Body", resourceCulture);
            }
        }
        
        public static string Thumbnail_ShowThumbnailButton_Help {
            get {
                return ResourceManager.GetString("Thumbnail.ShowThumbnailButton.Help", resourceCulture);
            }
        }
        
        public static string ThumbnailSettings_Title {
            get {
                return ResourceManager.GetString("ThumbnailSettings.Title", resourceCulture);
            }
        }
        
        public static string UnsavedChanges_Body {
            get {
                return ResourceManager.GetString("UnsavedChanges.Body", resourceCulture);
            }
        }
        
        public static string UnsavedChanges_Generic_Body {
            get {
                return ResourceManager.GetString("UnsavedChanges.Generic.Body", resourceCulture);
            }
        }
        
        public static string UnsavedChanges_Title {
            get {
                return ResourceManager.GetString("UnsavedChanges.Title", resourceCulture);
            }
        }
        
        public static string UpAxis_Title {
            get {
                return ResourceManager.GetString("UpAxis.Title", resourceCulture);
            }
        }
    }
}
