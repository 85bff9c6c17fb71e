/*
 * Backs a material editor panel. SetSelectedMaterial reads a model material into typed value
 * holders and four texture items, taking it from saved attributes or from the exporter, while
 * isLoading suppresses change handling. Any edit to a holder or a tracked texture property goes
 * through OnValueChanged, which marks the editor dirty, recomputes the type-dependent overrides in
 * UpdateOverrides and triggers the DeferredUpdater. That updater's UpdateScene rebuilds a
 * SketchupMaterial through GetMaterial and pushes it to the material library and the scene. Edits
 * are written back to the model only by SaveMaterial, reached from RefreshIfPending or from
 * SetSelectedMaterial when saveChanges is set.
 */
namespace LightEditing {

	#region

	using System;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using System.Windows.Threading;
	using Eltador.Sketchup.Plugin.Export;

	#endregion

	/// <summary>
	/// Passes itself as the IValueSource to every BoundParameterValue and TextureItem it creates.
	/// </summary>
	public class MaterialEditorViewModel : ViewModelBase, IValueSource {

		private readonly MaterialExporter exporter;

		private readonly MaterialXmlSerializer serializer;
		
		private readonly ExportContext exportContext;
		
		private readonly IMaterialLibrary materialLibrary;
		
		private readonly ISceneUpdater sceneUpdater;
		
		private readonly Logger2 logger;
		
		private readonly IMaterialNameResolver nameResolver;
		
		private readonly Dispatcher dispatcher;
		
		private readonly IFileCopier fileCopier;

		private readonly TextureImageLoader imageLoader;
		
		/// <summary>
		/// Runs UpdateScene through the dispatcher whenever OnValueChanged triggers it.
		/// </summary>
		private readonly DeferredUpdater deferredUpdater;
		
		/// <summary>
		/// The model material being edited. It is null when nothing is selected, when the selection
		/// has no model, or after SaveMaterial finds the entity deleted, and UpdateScene returns
		/// early while it is null.
		/// </summary>
		private IMaterial material;
		
		/// <summary>
		/// Set by OnValueChanged. It is cleared after every load and after every SaveMaterial
		/// attempt, including one whose operation was aborted.
		/// </summary>
		private bool isDirty;
		
		/// <summary>
		/// True only inside the load block of SetSelectedMaterial, so every change handler ignores
		/// the writes made while the holders are being filled.
		/// </summary>
		private bool isLoading;
		
		private string materialName;
		
		private const string MaterialNameFallback = "No selection";
		
		private readonly TextureItem diffuseTexture;
		
		private readonly TextureItem maskTexture;
		
		private readonly TextureItem bumpTexture;
		
		private readonly TextureItem roughnessTexture;
		
		private readonly IValueHolder<SketchupMaterialType> type;
		
		private readonly IValueHolder<double> opacity;
		
		private readonly IValueHolder<Color> diffuseColor;
		
		private readonly IValueHolder<double> imageFade;
		
		private readonly IValueHolder<Color> emissiveColor;
		
		private readonly IValueHolder<double> emissiveStrength;
		
		private readonly IValueHolder<Color> albedoTintColor;

		private readonly IValueHolder<Color> tintColor;

		private readonly IValueHolder<double> roughness;

		private readonly IValueHolder<double> bumpAmount;

		private readonly IValueHolder<double> metallic;
		
		private readonly IValueHolder<double> specular;
		
		private readonly IValueHolder<double> indexOfRefraction;
		
		private readonly IValueHolder<bool> isSolidGlass;
		
		private readonly IValueHolder<bool> hasSelfIllumination;
		
		private readonly IValueHolder<bool> hasTransparency;
		
		private readonly IValueHolder<Color> waterColor;
		
		private readonly IValueHolder<float> windIntensity;
		
		private readonly IValueHolder<float> windDirectionAngle;

		private readonly IValueHolder<float> waveHeight;
		
		private readonly IValueHolder<float> waveScale;
		
		private readonly IValueHolder<float> causticsIntensity;
		
		private readonly IValueHolder<int> grassHeight;
		
		private readonly IValueHolder<int> grassHeightVariation;
		
		private MaterialSource selectedMaterialKind = MaterialSource.DEFAULT_MATERIAL;

		public MaterialEditorViewModel(MaterialExporter exporter, MaterialXmlSerializer serializer, ExportContext exportContext, IMaterialLibrary materialLibrary, ISceneUpdater sceneUpdater, Logger2 logger, IMaterialNameResolver nameResolver, Dispatcher dispatcher, IFileCopier fileCopier, TextureImageLoader imageLoader) {
			this.exporter = exporter;
			this.serializer = serializer;
			this.exportContext = exportContext;
			this.materialLibrary = materialLibrary;
			this.sceneUpdater = sceneUpdater;
			this.logger = logger;
			this.nameResolver = nameResolver;
			this.dispatcher = dispatcher;
			this.fileCopier = fileCopier;
			this.imageLoader = imageLoader;
			// Created before any holder exists, because a holder change reaches OnValueChanged,
			// which calls Trigger on this updater.
			this.deferredUpdater = new DeferredUpdater(this.dispatcher, new Action(this.UpdateScene));
			// CreateValue subscribes each holder to OnValueChanged, so any of these counts as an
			// edit once loading is over.
			this.hasTransparency = this.CreateValue<bool>();
			this.hasSelfIllumination = this.CreateValue<bool>();
			this.isSolidGlass = this.CreateValue<bool>();
			this.indexOfRefraction = this.CreateValue<double>();
			this.specular = this.CreateValue<double>();
			this.metallic = this.CreateValue<double>();
			this.bumpAmount = this.CreateValue<double>();
			this.roughness = this.CreateValue<double>();
			this.albedoTintColor = this.CreateValue<Color>();
			this.tintColor = this.CreateValue<Color>();
			this.emissiveStrength = this.CreateValue<double>();
			this.emissiveColor = this.CreateValue<Color>();
			this.imageFade = this.CreateValue<double>();
			this.diffuseColor = this.CreateValue<Color>();
			this.opacity = this.CreateValue<double>();
			this.type = this.CreateValue<SketchupMaterialType>();
			this.waterColor = this.CreateValue<Color>();
			this.windIntensity = this.CreateValue<float>();
			this.windDirectionAngle = this.CreateValue<float>();
			this.waveHeight = this.CreateValue<float>();
			this.waveScale = this.CreateValue<float>();
			this.causticsIntensity = this.CreateValue<float>();
			this.grassHeight = this.CreateValue<int>();
			this.grassHeightVariation = this.CreateValue<int>();
			// Each item gets this view model as its value source and a fixed slot; LoadTextureItem
			// later passes that slot to image loading.
			this.diffuseTexture = new TextureItem(this.logger, SketchupTextureSlot.ALBEDO, this, this.fileCopier, this.imageLoader);
			this.maskTexture = new TextureItem(this.logger, SketchupTextureSlot.MASK, this, this.fileCopier, this.imageLoader);
			this.bumpTexture = new TextureItem(this.logger, SketchupTextureSlot.BUMP, this, this.fileCopier, this.imageLoader);
			this.roughnessTexture = new TextureItem(this.logger, SketchupTextureSlot.ROUGHNESS, this, this.fileCopier, this.imageLoader);
			((INotifyPropertyChanged) this.IsSolidGlass).PropertyChanged += this.OnSolidGlassChanged;
			// Solid glass also keeps its OnValueChanged subscription from CreateValue, so this
			// handler runs in addition to it. The bump item gets OnBumpTextureChanged, which
			// supplies a default bump amount.
			this.BumpTexture.PropertyChanged += this.OnBumpTextureChanged;
			// The four per-texture settings feed OnValueChanged directly. Other item-level
			// property changes first pass through the OnTextureItemChanged filter.
			foreach (var textureItem in new TextureItem[] {this.DiffuseTexture, this.MaskTexture, this.BumpTexture, this.RoughnessTexture}) {
				((INotifyPropertyChanged) textureItem.IsEnabled).PropertyChanged += this.OnValueChanged;
				((INotifyPropertyChanged) textureItem.Brightness).PropertyChanged += this.OnValueChanged;
				((INotifyPropertyChanged) textureItem.IsInverted).PropertyChanged += this.OnValueChanged;
				((INotifyPropertyChanged) textureItem.UseExplicitTransformation).PropertyChanged += this.OnValueChanged;
				textureItem.PropertyChanged += this.OnTextureItemChanged;
			}
		}

		public static SketchupMaterialType[] AllTypes { get; } = TextureSlotRegistry<SketchupMaterialType>.GetValues();
		
		public static float MaxTransparentOpacity { get; } = 0.9499f;

		public TextureItem DiffuseTexture {
			get {
				return this.diffuseTexture;
			}
		}

		public TextureItem MaskTexture {
			get {
				return this.maskTexture;
			}
		}

		public TextureItem BumpTexture {
			get {
				return this.bumpTexture;
			}
		}

		public TextureItem RoughnessTexture {
			get {
				return this.roughnessTexture;
			}
		}

		public IValueHolder<SketchupMaterialType> Type {
			get {
				return this.type;
			}
		}

		public IValueHolder<double> Opacity {
			get {
				return this.opacity;
			}
		}

		public IValueHolder<Color> DiffuseColor {
			get {
				return this.diffuseColor;
			}
		}

		public IValueHolder<double> ImageFade {
			get {
				return this.imageFade;
			}
		}

		public IValueHolder<Color> EmissiveColor {
			get {
				return this.emissiveColor;
			}
		}

		public IValueHolder<double> EmissiveStrength {
			get {
				return this.emissiveStrength;
			}
		}

		public IValueHolder<Color> AlbedoTintColor {
			get {
				return this.albedoTintColor;
			}
		}

		public IValueHolder<Color> TintColor {
			get {
				return this.tintColor;
			}
		}

		public IValueHolder<double> Roughness {
			get {
				return this.roughness;
			}
		}

		public IValueHolder<double> BumpAmount {
			get {
				return this.bumpAmount;
			}
		}

		public IValueHolder<double> Metallic {
			get {
				return this.metallic;
			}
		}

		public IValueHolder<double> Specular {
			get {
				return this.specular;
			}
		}

		public IValueHolder<double> IndexOfRefraction {
			get {
				return this.indexOfRefraction;
			}
		}

		public IValueHolder<bool> IsSolidGlass {
			get {
				return this.isSolidGlass;
			}
		}

		public IValueHolder<bool> HasSelfIllumination {
			get {
				return this.hasSelfIllumination;
			}
		}

		public IValueHolder<bool> HasTransparency {
			get {
				return this.hasTransparency;
			}
		}

		public IValueHolder<Color> WaterColor {
			get {
				return this.waterColor;
			}
		}

		public IValueHolder<float> WindIntensity {
			get {
				return this.windIntensity;
			}
		}

		public IValueHolder<float> WindDirectionAngle {
			get {
				return this.windDirectionAngle;
			}
		}

		public IValueHolder<float> WaveHeight {
			get {
				return this.waveHeight;
			}
		}

		public IValueHolder<float> WaveScale {
			get {
				return this.waveScale;
			}
		}

		public IValueHolder<float> CausticsIntensity {
			get {
				return this.causticsIntensity;
			}
		}

		public IValueHolder<int> GrassHeight {
			get {
				return this.grassHeight;
			}
		}

		public IValueHolder<int> GrassHeightVariation {
			get {
				return this.grassHeightVariation;
			}
		}

		/// <summary>
		/// Raised with null after a material finishes loading, and with a slot whenever a caller
		/// passes one to RaiseTextureSlotSelected.
		/// </summary>
		public event EventHandler<TextureSlotEventArgs> TextureSlotSelected;

		public MaterialSource SelectedMaterialKind {
			get {
				return this.selectedMaterialKind;
			}
			set {
				// The notification name comes from the string table, not from a literal.
				this.SetProperty(ref this.selectedMaterialKind, value, StringTable.GetString2(3978));
			}
		}

		public string MaterialName {
			get {
				return this.materialName;
			}
			set {
				this.SetProperty(ref this.materialName, value, StringTable.GetString2(4019));
			}
		}

		/// <summary>
		/// Writes outstanding edits to the model. Nothing happens when no holder has changed since
		/// the last load or save.
		/// </summary>
		public void RefreshIfPending() {
			if (this.isDirty) {
				this.SaveMaterial();
			}
		}

		public void RaiseTextureSlotSelected(SketchupTextureSlot? slot) {
			// The handler is copied to a local before the null check, so an unsubscribe between
			// the check and the call cannot leave it null.
			var handler = this.TextureSlotSelected;
			if (handler == null) {
				return;
			}
			handler(this, new TextureSlotEventArgs(slot));
		}

		/// <summary>
		/// Recomputes the overrides after the action. Unlike OnValueChanged, this neither marks the
		/// editor dirty nor schedules a scene update itself.
		/// </summary>
		public void RunAndRefresh(Action action) {
			action();
			this.UpdateOverrides();
		}

		/// <summary>
		/// The model texture's size wins. If there is none, the diffuse item's explicit size is
		/// used, but only when that item is enabled and uses explicit transformation. Otherwise 1
		/// by 1 is reported.
		/// </summary>
		public void GetTextureSize(out double width, out double height) {
			var texture = this.material.Texture;
			if (texture != null) {
				width = texture.Width;
				height = texture.Height;
				return;
			}
			if (this.DiffuseTexture.IsEnabled.ActiveValue) {
				if (this.DiffuseTexture.UseExplicitTransformation.ActiveValue) {
					width = this.DiffuseTexture.Width;
					height = this.DiffuseTexture.Height;
					return;
				}
			}
			width = 1.0;
			height = 1.0;
		}

		private IValueHolder<T> CreateValue<T>() {
			// The holder is bound to this view model as its value source, then wired to the shared
			// change handler.
			var value = new BoundParameterValue<T>(this);
			value.PropertyChanged += this.OnValueChanged;
			return value;
		}

		private void OnValueChanged(object sender, PropertyChangedEventArgs e) {
			// Loading writes many holders in a row; returning here keeps those writes from marking
			// the editor dirty or scheduling scene updates.
			if (this.isLoading) {
				return;
			}
			this.isDirty = true;
			this.UpdateOverrides();
			// Overrides are refreshed before the deferred scene update, so UpdateScene reads
			// active values that already reflect the new type and flags.
			this.deferredUpdater.Trigger();
		}

		/// <summary>
		/// Gives solid glass a starting roughness. When not loading, roughness is exactly 0, the
		/// change is to the property named by string-table entry 3025 and solid glass is now on,
		/// roughness becomes 0.3. A non-zero roughness is never overwritten.
		/// </summary>
		private void OnSolidGlassChanged(object sender, PropertyChangedEventArgs e) {
			if (this.isLoading) {
				return;
			}
			if (!this.Roughness.ActiveValue.Equals(0.0)) {
				return;
			}
			if (e.PropertyName != StringTable.GetString2(3025)) {
				return;
			}
			if (!this.IsSolidGlass.ActiveValue) {
				return;
			}
			// Assigning the holder fires its own OnValueChanged subscription, so this counts as an
			// edit.
			this.Roughness.ActiveValue = 0.3;
		}

		/// <summary>
		/// Gives a newly set bump texture a starting amount. Both active and serialized amounts
		/// must be exactly 0, the property must match string-table entry 4044 (also forwarded by
		/// OnTextureItemChanged), and the item must have a non-empty file path; the serialized
		/// amount then becomes 3.0.
		/// </summary>
		private void OnBumpTextureChanged(object sender, PropertyChangedEventArgs e) {
			if (this.isLoading) {
				return;
			}
			if (!this.BumpAmount.ActiveValue.Equals(0.0)) {
				return;
			}
			if (!this.BumpAmount.SerializedValue.Equals(0.0)) {
				return;
			}
			if (e.PropertyName != StringTable.GetString2(4044)) {
				return;
			}
			if (string.IsNullOrEmpty(this.BumpTexture.Filepath)) {
				return;
			}
			this.BumpAmount.SerializedValue = 3.0;
		}

		/// <summary>
		/// Each call passes a holder, a condition and a forced value. Later conditions read
		/// ActiveValue of holders handled in earlier calls, so the order of these calls matters.
		/// </summary>
		private void UpdateOverrides() {
			var materialType = this.Type.ActiveValue;
			// For WATER, all four texture items get false. For GRASS, only the mask item does.
			PropertyBinder.OverrideIf(this.DiffuseTexture.IsEnabled, materialType == SketchupMaterialType.WATER, false);
			PropertyBinder.OverrideIf(this.MaskTexture.IsEnabled, materialType == SketchupMaterialType.WATER || materialType == SketchupMaterialType.GRASS, false);
			PropertyBinder.OverrideIf(this.BumpTexture.IsEnabled, materialType == SketchupMaterialType.WATER, false);
			PropertyBinder.OverrideIf(this.RoughnessTexture.IsEnabled, materialType == SketchupMaterialType.WATER, false);
			// Self-illumination gets false for every type but DEFAULT. This must come before the
			// transparency call, whose condition reads HasSelfIllumination.ActiveValue.
			PropertyBinder.OverrideIf(this.HasSelfIllumination, materialType != SketchupMaterialType.DEFAULT, false);
			PropertyBinder.OverrideIf(
				this.HasTransparency, 
				this.HasSelfIllumination.ActiveValue || materialType == SketchupMaterialType.FOLIAGE, 
				false
			);
			// Reads the mask's enabled state from the call above, so an enabled mask forces solid
			// glass off.
			PropertyBinder.OverrideIf(this.IsSolidGlass, this.MaskTexture.IsEnabled.ActiveValue, false);
			// BumpAmount follows the bump item's override. Specular then reads Metallic after its
			// override, so a metallic of 1.0 or more pins specular at 0.5. AlbedoTintColor is
			// pinned to white while transparency is active, because GetMaterial then takes the
			// tint from TintColor.
			PropertyBinder.OverrideIf(this.BumpAmount, !this.BumpTexture.IsEnabled.ActiveValue, 0.0);
			PropertyBinder.OverrideIf(this.Metallic, materialType != SketchupMaterialType.DEFAULT, 0.0);
			PropertyBinder.OverrideIf(this.Specular, this.Metallic.ActiveValue >= 1.0, 0.5);
			PropertyBinder.OverrideIf(this.AlbedoTintColor, this.HasTransparency.ActiveValue, Colors.White);
		}

		/// <summary>
		/// Loads the given material into the editor, optionally saving pending edits to the
		/// previous one first.
		/// </summary>
		public void SetSelectedMaterial(IMaterial selectedMaterial, bool saveChanges) {
			// Saving first matters because `material` still points at the previous selection here.
			// Pending edits are saved only for a material that was in the model.
			if (saveChanges) {
				if (this.isDirty) {
					if (this.SelectedMaterialKind == MaterialSource.MATERIAL_IN_MODEL) {
						this.SaveMaterial();
					}
				}
			}
			// Cleared unconditionally, so unsaved edits are dropped when saveChanges is false or
			// the previous selection was not a model material.
			this.isDirty = false;
			if (selectedMaterial == null) {
				this.material = null;
				this.MaterialName = StringTable.GetString2(4061);
				this.SelectedMaterialKind = MaterialSource.DEFAULT_MATERIAL;
				return;
			}
			// A material with no model is shown by name only. `material` stays null, so edits to
			// it never reach the scene.
			var model = ((SketchupEntity) selectedMaterial).Model;
			if (model == null) {
				this.material = null;
				this.MaterialName = selectedMaterial.DisplayName;
				this.SelectedMaterialKind = MaterialSource.MATERIAL_IN_LIBRARY;
				return;
			}
			this.material = selectedMaterial;
			this.MaterialName = selectedMaterial.DisplayName;
			this.SelectedMaterialKind = MaterialSource.MATERIAL_IN_MODEL;
			// Settings saved as attributes take precedence. Without them, the exporter derives a
			// material from the SketchUp material; with them, the exporter still applies the
			// source properties on top.
			var sketchupMaterial = this.serializer.LoadFromAttributes(selectedMaterial);
			if (sketchupMaterial == null) {
				sketchupMaterial = this.exporter.GetMaterial(selectedMaterial);
			} else {
				this.exporter.ApplySourceProperties(sketchupMaterial, selectedMaterial);
			}
			this.isLoading = true;
			try {
				// Example: opacity 0.4 with emissive strength 0 gives isTransparent true and
				// isEmissive false. Opacity then holds 0.4, EmissiveStrength shows the 5000
				// default, the tint goes to TintColor and AlbedoTintColor is white. With opacity
				// 1, Opacity holds 0 and the tint goes to AlbedoTintColor. GetMaterial maps these
				// back.
				var isEmissive = sketchupMaterial.EmissiveStrength > 0;
				var isTransparent = sketchupMaterial.Opacity < 1;
				var useTransparentTint = isTransparent && !isEmissive;
				this.Type.SerializedValue = sketchupMaterial.Type;
				this.Opacity.SerializedValue = isTransparent ? sketchupMaterial.Opacity : 0;
				this.DiffuseColor.SerializedValue = sketchupMaterial.DiffuseColor;
				this.ImageFade.SerializedValue = sketchupMaterial.ImageFade;
				this.EmissiveColor.SerializedValue = sketchupMaterial.EmissiveColor;
				this.EmissiveStrength.SerializedValue = isEmissive ? sketchupMaterial.EmissiveStrength : 5000;
				this.AlbedoTintColor.SerializedValue = useTransparentTint ? Colors.White : sketchupMaterial.TintColor;
				this.TintColor.SerializedValue = useTransparentTint ? sketchupMaterial.TintColor : Colors.White;
				this.Roughness.SerializedValue = sketchupMaterial.Roughness;
				this.BumpAmount.SerializedValue = sketchupMaterial.BumpAmount;
				this.Metallic.SerializedValue = sketchupMaterial.Metallic;
				this.Specular.SerializedValue = sketchupMaterial.Specular;
				this.IndexOfRefraction.SerializedValue = sketchupMaterial.IndexOfRefraction;
				this.IsSolidGlass.SerializedValue = sketchupMaterial.IsSolidGlass;
				this.HasSelfIllumination.SerializedValue = isEmissive;
				this.HasTransparency.SerializedValue = isTransparent;
				this.LoadTextureItem(this.DiffuseTexture, sketchupMaterial.DiffuseTexture);
				this.LoadTextureItem(this.MaskTexture, sketchupMaterial.MaskTexture);
				this.LoadTextureItem(this.BumpTexture, sketchupMaterial.BumpTexture);
				this.LoadTextureItem(this.RoughnessTexture, sketchupMaterial.RoughnessTexture);
				// Defaults are used unless the material is WATER with stored parameters, so the
				// water controls hold values even while another type is selected.
				var waterParameters = SketchupWaterMaterial.CreateDefault();
				if (sketchupMaterial.Type == SketchupMaterialType.WATER) {
					if (sketchupMaterial.WaterParameters != null) {
						waterParameters = sketchupMaterial.WaterParameters;
					}
				}
				this.WaterColor.SerializedValue = waterParameters.WaterColor;
				this.WindIntensity.SerializedValue = waterParameters.WindIntensity;
				this.WindDirectionAngle.SerializedValue = waterParameters.WindDirectionAngle;
				this.WaveHeight.SerializedValue = waterParameters.WaveHeight;
				this.WaveScale.SerializedValue = waterParameters.WaveScale;
				this.CausticsIntensity.SerializedValue = waterParameters.CausticsIntensity;
				// Grass controls follow the same rule: stored parameters only for GRASS, defaults
				// otherwise.
				var grassParameters = SketchupGrassMaterial.CreateDefault();
				if (sketchupMaterial.Type == SketchupMaterialType.GRASS) {
					if (sketchupMaterial.GrassParameters != null) {
						grassParameters = sketchupMaterial.GrassParameters;
					}
				}
				this.GrassHeight.SerializedValue = grassParameters.Height;
				this.GrassHeightVariation.SerializedValue = grassParameters.HeightVariation;
			} finally {
				// These run even if loading throws. Change handling resumes, the loaded values do
				// not count as edits, and the overrides match the new type.
				this.isLoading = false;
				this.isDirty = false;
				this.UpdateOverrides();
			}
			// Null tells subscribers that no texture slot is selected for the new material.
			this.RaiseTextureSlotSelected(null);
		}

		/// <summary>
		/// Runs from the DeferredUpdater. It assigns the rebuilt material through the exporter,
		/// stores the assignment in the library under the entity's Id, and then pushes every
		/// library material to the scene under the export root.
		/// </summary>
		private void UpdateScene() {
			if (this.material == null) {
				return;
			}
			var sketchupMaterial = this.GetMaterial();
			var assignment = this.exporter.AssignMaterial(this.material, sketchupMaterial, true);
			this.materialLibrary.UpdateMaterial(new MaterialKey(((SketchupEntity) this.material).Id), assignment);
			this.sceneUpdater.UpdateMaterials(this.exportContext.RootInstance, this.materialLibrary.AllMaterials);
		}

		/// <summary>
		/// Builds the export description from active values. A self-illumination flag that is off
		/// gives strength 0, and a transparency flag that is off gives opacity 1 and takes the tint
		/// from AlbedoTintColor. Texture size is one model unit per side, and only the water or
		/// grass parameters that match the type are attached.
		/// </summary>
		private SketchupMaterial GetMaterial() {
			var sketchupMaterial = new SketchupMaterial {
				ImageFade = this.ImageFade.ActiveValue, 
				DiffuseColor = this.DiffuseColor.ActiveValue, 
				EmissiveColor = this.EmissiveColor.ActiveValue, 
				EmissiveStrength = this.HasSelfIllumination.ActiveValue
					? this.EmissiveStrength.ActiveValue
					: 0, 
				IndexOfRefraction = this.IndexOfRefraction.ActiveValue, 
				BumpAmount = this.BumpTexture != null ? this.BumpAmount.ActiveValue : 0, 
				Metallic = this.Metallic.ActiveValue, 
				Opacity = this.HasTransparency.ActiveValue ? this.Opacity.ActiveValue : 1, 
				Roughness = this.Roughness.ActiveValue, 
				Specular = this.Specular.ActiveValue, 
				TintColor = this.HasTransparency.ActiveValue ? this.TintColor.ActiveValue : this.AlbedoTintColor.ActiveValue, 
				Type = this.Type.ActiveValue, 
				IsSolidGlass = this.IsSolidGlass.ActiveValue, 
				TextureWidth = UnitConverter.ToModelUnits(1.0), 
				TextureHeight = UnitConverter.ToModelUnits(1.0), 
				DiffuseTexture = ToSketchupTexture(this.DiffuseTexture), 
				MaskTexture = ToSketchupTexture(this.MaskTexture), 
				BumpTexture = ToSketchupTexture(this.BumpTexture), 
				RoughnessTexture = ToSketchupTexture(this.RoughnessTexture), 
			};
			if (this.Type.ActiveValue == SketchupMaterialType.WATER) {
				var waterParameters = new SketchupWaterMaterial {
					WaterColor = this.WaterColor.ActiveValue, 
					WindIntensity = this.WindIntensity.ActiveValue, 
					WindDirectionAngle = this.WindDirectionAngle.ActiveValue, 
					WaveHeight = this.WaveHeight.ActiveValue, 
					WaveScale = this.WaveScale.ActiveValue, 
					CausticsIntensity = this.CausticsIntensity.ActiveValue
				};
				sketchupMaterial.WaterParameters = waterParameters;
			} else if (this.Type.ActiveValue == SketchupMaterialType.GRASS) {
				var grassParameters = new SketchupGrassMaterial {
					Height = this.GrassHeight.ActiveValue, 
					HeightVariation = this.GrassHeightVariation.ActiveValue
				};
				sketchupMaterial.GrassParameters = grassParameters;
			}
			return sketchupMaterial;
		}

		/// <summary>
		/// A deleted entity is dropped and shown as no selection instead of being written to.
		/// </summary>
		private void SaveMaterial() {
			if (((SketchupEntity) this.material).IsDeleted) {
				this.material = null;
				this.MaterialName = StringTable.GetString2(4061);
				this.isDirty = false;
				return;
			}
			var model = ((SketchupEntity) this.material).Model;
			var sketchupMaterial = this.GetMaterial();
			// The model change and the attribute write share one operation. Any exception aborts
			// that operation and is not rethrown, and isDirty is cleared either way.
			model.StartOperation(StringTable.GetString2(4086), false);
			try {
				this.ApplyToModelMaterial(sketchupMaterial);
				this.serializer.SaveToAttributes(this.material, sketchupMaterial);
				model.CommitOperation();
			} catch {
				model.AbortOperation();
			}
			this.isDirty = false;
		}

		/// <summary>
		/// Copies the editor's diffuse settings onto the SketchUp material, and may rewrite texture
		/// entries in sketchupMaterial before SaveMaterial stores it as attributes. WATER returns
		/// at once, leaving the model material, including its alpha, untouched.
		/// </summary>
		private void ApplyToModelMaterial(SketchupMaterial sketchupMaterial) {
			if (this.Type.ActiveValue == SketchupMaterialType.WATER) {
				return;
			}
			var texture = this.material.Texture;
			// Size of the current texture, captured before any texture is replaced; 1 by 1 when
			// there is none.
			var width = texture?.Width ?? 1.0;
			var height = texture?.Height ?? 1.0;
			// With diffuse disabled, the texture is removed and the colour is applied fully
			// opaque; opacity is carried by Alpha at the end instead.
			if (!this.DiffuseTexture.IsEnabled.ActiveValue) {
				this.material.SetTexture(null);
				var color = this.DiffuseColor.ActiveValue; // creates a copy of the colour
				this.material.Color = new ArgbColor {
					A = 255, R = color.R, G = color.G, B = color.B
				};
			} else {
				if (this.DiffuseTexture.Source == SketchupTextureSource.TEXTURE_PATH_ABSOLUTE) {
					// Linked items are listed before SetTexture replaces the texture. The saved
					// description is then pointed at SketchUp's own texture path with source
					// SKETCHUP, so a later load reads it back through the model texture in
					// LoadTextureImage.
					var linkedTextures = this.DiffuseTexture.EnumerateLinkedTextures().ToList();
					this.material.SetTexture(this.DiffuseTexture.Filepath);
					sketchupMaterial.DiffuseTexture.Filepath = this.material.Texture.Filepath;
					sketchupMaterial.DiffuseTexture.Source = SketchupTextureSource.SKETCHUP;
					// Without explicit transformation, the new texture keeps the size captured
					// from the previous texture.
					if (!this.DiffuseTexture.UseExplicitTransformation.ActiveValue) {
						this.material.Texture.SetSize(width, height);
					}
					// Each linked slot receives the same path and source as the diffuse entry.
					foreach (var textureItem in linkedTextures) {
						var linkedTexture = sketchupMaterial.GetTexture(textureItem.Slot);
						linkedTexture.Filepath = sketchupMaterial.DiffuseTexture.Filepath;
						linkedTexture.Source = SketchupTextureSource.SKETCHUP;
					}
				} else if (this.material.MaterialType == MaterialKind.COLORIZED_TEXTURE) {
					// A colourised texture gets the texture's average colour with shift colouring.
					this.material.Color = this.material.Texture.AverageColor;
					this.material.ColorizeType = ColorizeMode.SHIFT;
				}
				// transform
				if (this.DiffuseTexture.UseExplicitTransformation.ActiveValue) {
					// The explicit size is written to the model texture only when it differs from
					// the captured size. The saved flag is then cleared, since the size now lives
					// on the model texture itself.
					if (!width.Equals(this.DiffuseTexture.Width) || !height.Equals(this.DiffuseTexture.Height)) {
						this.material.Texture.SetSize(this.DiffuseTexture.Width, this.DiffuseTexture.Height);
					}
					sketchupMaterial.DiffuseTexture.UseExplicitTransformation = false;
				}
			}
			// This is 1 unless transparency is on, per GetMaterial.
			this.material.Alpha = sketchupMaterial.Opacity;
		}

		/// <summary>
		/// A SKETCHUP source ignores filepath and loads the image of the edited material's texture,
		/// named through the name resolver; it returns null when that material has no texture. An
		/// absolute path goes through LoadImageOrDefault. Any other source gives null.
		/// </summary>
		internal BitmapSource LoadTextureImage(SketchupTextureSource source, string filepath, SketchupTextureSlot slot) {
			if (source == SketchupTextureSource.SKETCHUP) {
				var texture = this.material.Texture;
				if (texture == null) {
					return null;
				}
				var textureName = this.nameResolver.BuildName(
					texture, 
					new MaterialKey(((SketchupEntity) texture).Id), 
					true
				);
				return this.imageLoader.LoadImage(textureName, slot);
			}
			if (source == SketchupTextureSource.TEXTURE_PATH_ABSOLUTE) {
				return this.imageLoader.LoadImageOrDefault(filepath, slot);
			}
			return null;
		}

		/// <summary>
		/// Forwards the window handle to the logger.
		/// </summary>
		public void SetOwnerWindow(nint handle) {
			this.logger.SetOwnerWindow(handle);
		}

		/// <summary>
		/// Only the four item properties named by string-table entries 4044, 4129, 4142 and 4153
		/// count as edits. Every other item notification is ignored here.
		/// </summary>
		private void OnTextureItemChanged(object sender, PropertyChangedEventArgs e) {
			var propertyName = e.PropertyName;
			if (propertyName != StringTable.GetString2(4044) &&
			    propertyName != StringTable.GetString2(4129) &&
			    propertyName != StringTable.GetString2(4142) &&
			    propertyName != StringTable.GetString2(4153)) {
				return;
			}
			this.OnValueChanged(sender, e);
		}

		/// <summary>
		/// Fills one texture item during loading, while isLoading keeps these writes from counting
		/// as edits.
		/// </summary>
		private void LoadTextureItem(TextureItem textureItem, SketchupTexture texture) {
			// The previous image is cleared first. A null texture then only clears the path,
			// leaving brightness, inversion and size from the earlier material.
			textureItem.OriginalImage = null;
			if (texture == null) {
				textureItem.Filepath = null;
				return;
			}
			// Stored brightness is a fraction that the editor shows as a percentage, so 0.8 loads
			// as 80.
			textureItem.Brightness.SerializedValue = texture.Brightness * 100.0;
			textureItem.IsInverted.SerializedValue = texture.IsInverted;
			textureItem.OriginalImage = this.LoadTextureImage(texture.Source, texture.Filepath, textureItem.Slot);
			textureItem.Source = texture.Source;
			// The path is kept only when an image actually loaded, so an unreadable file leaves
			// the item without a path.
			textureItem.Filepath = textureItem.OriginalImage != null ? texture.Filepath : null;
			textureItem.UseExplicitTransformation.ActiveValue = texture.UseExplicitTransformation;
			textureItem.Width = texture.Width;
			textureItem.Height = texture.Height;
		}

		/// <summary>
		/// A disabled item yields null, so GetMaterial leaves that slot empty. Brightness is
		/// converted back from percent, so 80 becomes 0.8.
		/// </summary>
		internal static SketchupTexture ToSketchupTexture(TextureItem textureItem) {
			if (!textureItem.IsEnabled.ActiveValue) {
				return null;
			}
			return new SketchupTexture {
				Brightness = textureItem.Brightness.ActiveValue / 100.0, 
				IsInverted = textureItem.IsInverted.ActiveValue,
				Source = textureItem.Source, 
				Filepath = textureItem.Filepath, 
				UseExplicitTransformation = textureItem.UseExplicitTransformation.ActiveValue, 
				Width = textureItem.Width, 
				Height = textureItem.Height
			};
		}
	}
}
