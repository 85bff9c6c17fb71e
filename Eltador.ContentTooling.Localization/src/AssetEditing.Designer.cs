namespace Eltador.ContentTooling.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AssetEditing {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AssetEditing() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Eltador.ContentTooling.Localization.AssetEditing", typeof(AssetEditing).Assembly);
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
        
        public static string Attachment_AddFiles_Button {
            get {
                return ResourceManager.GetString("Attachment.AddFiles.Button", resourceCulture);
            }
        }
        
        public static string Attachment_FilesAttached_Body {
            get {
                return ResourceManager.GetString("Attachment.FilesAttached.Body", resourceCulture);
            }
        }
        
        public static string Attachment_RemoveAttachments_Body {
            get {
                return ResourceManager.GetString("Attachment.RemoveAttachments.Body", resourceCulture);
            }
        }
        
        public static string Attachment_RemoveAttachments_Title {
            get {
                return ResourceManager.GetString("Attachment.RemoveAttachments.Title", resourceCulture);
            }
        }
        
        public static string Customization_Materials_Name {
            get {
                return ResourceManager.GetString("Customization.Materials.Name", resourceCulture);
            }
        }
        
        public static string Customization_None_Name {
            get {
                return ResourceManager.GetString("Customization.None.Name", resourceCulture);
            }
        }
        
        public static string Customization_Partial_Name {
            get {
                return ResourceManager.GetString("Customization.Partial.Name", resourceCulture);
            }
        }
        
        public static string Customization_Title {
            get {
                return ResourceManager.GetString("Customization.Title", resourceCulture);
            }
        }
        
        public static string Item_Duplicate_Suffix {
            get {
                return ResourceManager.GetString("Item.Duplicate.Suffix", resourceCulture);
            }
        }
        
        public static string Item_NameEmptyError {
            get {
                return ResourceManager.GetString("Item.NameEmptyError", resourceCulture);
            }
        }
        
        public static string Item_NameNotUniqueError {
            get {
                return ResourceManager.GetString("Item.NameNotUniqueError", resourceCulture);
            }
        }
        
        public static string Material_BaseName {
            get {
                return ResourceManager.GetString("Material.BaseName", resourceCulture);
            }
        }
        
        public static string Material_BatchImport_HelpText {
            get {
                return ResourceManager.GetString("Material.BatchImport.HelpText", resourceCulture);
            }
        }
        
        public static string Material_ContextMenu_Delete_Text {
            get {
                return ResourceManager.GetString("Material.ContextMenu.Delete.Text", resourceCulture);
            }
        }
        
        public static string Material_ContextMenu_Duplicate_Text {
            get {
                return ResourceManager.GetString("Material.ContextMenu.Duplicate.Text", resourceCulture);
            }
        }
        
        public static string Material_ContextMenu_Rename_Text {
            get {
                return ResourceManager.GetString("Material.ContextMenu.Rename.Text", resourceCulture);
            }
        }
        
        public static string Material_Create_Title {
            get {
                return ResourceManager.GetString("Material.Create.Title", resourceCulture);
            }
        }
        
        public static string Material_EncryptMaterials_Title {
            get {
                return ResourceManager.GetString("Material.EncryptMaterials.Title", resourceCulture);
            }
        }
        
        public static string Material_RemovePrompt_Body {
            get {
                return ResourceManager.GetString("Material.RemovePrompt.Body", resourceCulture);
            }
        }
        
        public static string Material_RemovePrompt_Title {
            get {
                return ResourceManager.GetString("Material.RemovePrompt.Title", resourceCulture);
            }
        }
        
        public static string Mesh_Delete_Body {
            get {
                return ResourceManager.GetString("Mesh.Delete.Body", resourceCulture);
            }
        }
        
        public static string Mesh_Delete_Title {
            get {
                return ResourceManager.GetString("Mesh.Delete.Title", resourceCulture);
            }
        }
        
        public static string OpenMaterialEditor_Button {
            get {
                return ResourceManager.GetString("OpenMaterialEditor.Button", resourceCulture);
            }
        }
        
        public static string Properties_Title {
            get {
                return ResourceManager.GetString("Properties.Title", resourceCulture);
            }
        }
        
        public static string Scene_Empty_Text {
            get {
                return ResourceManager.GetString("Scene.Empty.Text", resourceCulture);
            }
        }
        
        public static string Scene_ImportGeometry_Button {
            get {
                return ResourceManager.GetString("Scene.ImportGeometry.Button", resourceCulture);
            }
        }
        
        public static string Scene_ImportGeometry_HelpText {
            get {
                return ResourceManager.GetString("Scene.ImportGeometry.HelpText", resourceCulture);
            }
        }
        
        public static string Scene_Title {
            get {
                return ResourceManager.GetString("Scene.Title", resourceCulture);
            }
        }
        
        public static string Thumbnail_Capture_Button {
            get {
                return ResourceManager.GetString("Thumbnail.Capture.Button", resourceCulture);
            }
        }
        
        public static string Thumbnail_CaptureProgress_Title {
            get {
                return ResourceManager.GetString("Thumbnail.CaptureProgress.Title", resourceCulture);
            }
        }
        
        public static string Thumbnail_CaptureWithCurrentPosition_Button {
            get {
                return ResourceManager.GetString("Thumbnail.CaptureWithCurrentPosition.Button", resourceCulture);
            }
        }
        
        public static string Thumbnail_GoToLocation_Button {
            get {
                return ResourceManager.GetString("Thumbnail.GoToLocation.Button", resourceCulture);
            }
        }
        
        public static string Thumbnail_Open_Button {
            get {
                return ResourceManager.GetString("Thumbnail.Open.Button", resourceCulture);
            }
        }
        
        public static string Thumbnail_RecaptureVariants_Button {
            get {
                return ResourceManager.GetString("Thumbnail.RecaptureVariants.Button", resourceCulture);
            }
        }
        
        public static string Thumbnail_SafeFrame_Title {
            get {
                return ResourceManager.GetString("Thumbnail.SafeFrame.Title", resourceCulture);
            }
        }
        
        public static string Validation_Errors_Title {
            get {
                return ResourceManager.GetString("Validation.Errors.Title", resourceCulture);
            }
        }
        
        public static string Validation_InvalidVariantCount_Body {
            get {
                return ResourceManager.GetString("Validation.InvalidVariantCount.Body", resourceCulture);
            }
        }
        
        public static string Validation_MissingCustomization_HelpText {
            get {
                return ResourceManager.GetString("Validation.MissingCustomization.HelpText", resourceCulture);
            }
        }
        
        public static string Validation_MissingCustomization_Name {
            get {
                return ResourceManager.GetString("Validation.MissingCustomization.Name", resourceCulture);
            }
        }
        
        public static string Validation_MissingLod_Name {
            get {
                return ResourceManager.GetString("Validation.MissingLod.Name", resourceCulture);
            }
        }
        
        public static string Validation_MissingMaterial_Name {
            get {
                return ResourceManager.GetString("Validation.MissingMaterial.Name", resourceCulture);
            }
        }
        
        public static string Validation_MissingProperties_Body {
            get {
                return ResourceManager.GetString("Validation.MissingProperties.Body", resourceCulture);
            }
        }
        
        public static string Validation_MissingProperties_Title {
            get {
                return ResourceManager.GetString("Validation.MissingProperties.Title", resourceCulture);
            }
        }
        
        public static string Validation_NoMesh_Name {
            get {
                return ResourceManager.GetString("Validation.NoMesh.Name", resourceCulture);
            }
        }
        
        public static string Validation_NoThumbnail_Name {
            get {
                return ResourceManager.GetString("Validation.NoThumbnail.Name", resourceCulture);
            }
        }
        
        public static string Variant_Add_Title {
            get {
                return ResourceManager.GetString("Variant.Add.Title", resourceCulture);
            }
        }
        
        public static string Variant_BaseName {
            get {
                return ResourceManager.GetString("Variant.BaseName", resourceCulture);
            }
        }
        
        public static string Variant_Duplicate_Title {
            get {
                return ResourceManager.GetString("Variant.Duplicate.Title", resourceCulture);
            }
        }
        
        public static string Variant_LevelOfDetail_Title {
            get {
                return ResourceManager.GetString("Variant.LevelOfDetail.Title", resourceCulture);
            }
        }
        
        public static string Variant_Name_Title {
            get {
                return ResourceManager.GetString("Variant.Name.Title", resourceCulture);
            }
        }
        
        public static string Variant_Remove_Title {
            get {
                return ResourceManager.GetString("Variant.Remove.Title", resourceCulture);
            }
        }
        
        public static string Variant_RemovePrompt_Body {
            get {
                return ResourceManager.GetString("Variant.RemovePrompt.Body", resourceCulture);
            }
        }
        
        public static string Variant_RemovePrompt_Title {
            get {
                return ResourceManager.GetString("Variant.RemovePrompt.Title", resourceCulture);
            }
        }
        
        public static string Variant_Rename_Title {
            get {
                return ResourceManager.GetString("Variant.Rename.Title", resourceCulture);
            }
        }
    }
}
