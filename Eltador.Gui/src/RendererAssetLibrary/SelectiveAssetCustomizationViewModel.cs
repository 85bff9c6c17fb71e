/*
 * View model for one submesh/material slot whose material is picked from a list of alternatives
 * across one or more placed assets. The constructor builds a preview per option and two maps
 * between list positions and material indices, then tallies each placed asset's chosen option to
 * set the initial selection. SelectedIndex works in list positions; GetData translates the
 * position back to a material index for an AlternativeMaterial override, and ResetData returns to
 * position 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eltador.Assets.Customization;
using Eltador.Gui.Materials;
using Eltador.IO;
using Eltador.Materials;

namespace Eltador.Gui.RendererAssetLibrary;

public class SelectiveAssetCustomizationViewModel : ObservableObject, IAssetMaterialCustomizationViewModel
{
    public event System.EventHandler? StateChanged;
    private bool _suppressStateChanged;

    public (short submesh, short material) SubmeshKey { get; }
    public int Index { get; init; }

    /// <summary>
    /// Null while the selection is -1 (assets disagree); otherwise a texture brush if the option
    /// has a diffuse texture, else a solid brush of its color.
    /// </summary>
    public System.Windows.Media.Brush? PreviewBrush
    {
        get {
            if (this.SelectedIndex.ActiveValue < 0) {
                return null;
            }

            var selection = this.Selections.ElementAt(this.SelectedIndex.ActiveValue);
            if (selection.AlbedoTexture is not null) {
                return new System.Windows.Media.ImageBrush(selection.AlbedoTexture);
            }

            return new System.Windows.Media.SolidColorBrush(selection.AlbedoColor.ActiveValue);
        }
    }

    public System.Collections.Generic.IReadOnlyList<MaterialPreviewViewModel> Selections { get; }
    public AssetCustomizationSetting<short> SelectedIndex { get; }
    
    public bool IsMultiValue => this.SelectedIndex.IsMultiValue;
    public bool IsCustomized => this.SelectedIndex.ActiveValue != this.DefaultIndex;
    public short DefaultIndex { get; }

    /// <summary>
    /// Counts how many placed assets use each list position.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<short, int> _uniqueIndices = new();
    /// <summary>
    /// List position to material index; for options [(5, A), (9, B)] this holds {0: 5, 1: 9}.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<int, short> _materialMap = new();
    /// <summary>
    /// Material index to list position, {5: 0, 9: 1} in the same example; a repeated material index
    /// keeps the later position.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<short, short> _reverseMaterialMap = new();

    public SelectiveAssetCustomizationViewModel((short submesh, short material) submeshKey,
                                                System.Collections.Generic.List<(short, ExportedMaterial)> materialOptions,
                                                System.Collections.Generic.IEnumerable<AlternativeMaterial?> placedAssetConfigurations,
                                                IImageLoader imageLoader)
    {
        this.SubmeshKey = submeshKey;
        
        var selections = new System.Collections.Generic.List<MaterialPreviewViewModel>(materialOptions.Count);
        foreach (var (index, material) in materialOptions) {
            var selection = new MaterialPreviewViewModel();
            
            // Options with a non-blank diffuse texture path preview the loaded image; others
            // preview their diffuse color in ScRgb.
            if (!string.IsNullOrWhiteSpace(material.Texture.DiffuseTexture.File)) {
                selection.AlbedoTexture = imageLoader.LoadImage(material.Texture.DiffuseTexture.File!);
            } else {
                selection.AlbedoColor.ActiveValue = System.Windows.Media.Color.FromScRgb(1.0f,
                                                                                          material.Material.diffuseColorR,
                                                                                          material.Material.diffuseColorG,
                                                                                          material.Material.diffuseColorB);
            }

            selection.Glossyness.ActiveValue = material.Material.specular;
            selection.Metallicness.ActiveValue = material.Material.metallic;
            
            this._materialMap[selections.Count] = index;
            this._reverseMaterialMap[index] = (short) selections.Count;
            selections.Add(selection);
        }

        // Position 0, the first option, is always treated as the default.
        this.DefaultIndex = 0;
        this.Selections = selections;
        
        foreach (var materialConfiguration in placedAssetConfigurations) {
            // A configured MaterialIndex absent from the options throws KeyNotFoundException;
            // assets without a configuration count as the default position.
            var index = materialConfiguration.HasValue ?
                this._reverseMaterialMap[materialConfiguration.Value.MaterialIndex] :
                this.DefaultIndex;
            
            if (this._uniqueIndices.ContainsKey(index)) {
                this._uniqueIndices[index]++;
            } else {
                this._uniqueIndices[index] = 1;
            }
        }

        // Disagreeing assets start at -1; otherwise the single tallied position is used, or 0 via
        // FirstOrDefault when there are no placed assets.
        var isMultiValue = this._uniqueIndices.Count > 1;
        this.SelectedIndex = new AssetCustomizationSetting<short>(
                                                              isMultiValue ? (short)-1 : this._uniqueIndices.Keys.FirstOrDefault(),
                                                              this.DefaultIndex, 
                                                              isMultiValue);
        this.SelectedIndex.SettingChanged += this.OnSettingChanged;
    }

    private void OnSettingChanged(object? sender, System.EventArgs e)
    {
        if (!_suppressStateChanged) {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        if (sender == this.SelectedIndex) {
            RaisePropertyChanged(nameof(this.PreviewBrush));
        }
        
        RaisePropertyChanged(nameof(this.IsMultiValue));
    }
    
    public ((short submesh, short material) key, IMaterialCustomizationData material)? GetData()
    {
        // A selection still at the default position yields no override.
        if (this.SelectedIndex.ActiveValue == this.DefaultIndex) {
            return null;
        }
        
        // Clamps -1 to position 0, so an unresolved multi-value state maps to the first option's
        // material index.
        var index = Math.Max((short)0, this.SelectedIndex.ActiveValue);
        
        return (this.SubmeshKey, new AlternativeMaterial()
                                 {
                                     MaterialIndex = this._materialMap[index]
                                 });
    }

    /// <summary>
    /// The finally block clears suppression even if SetToDefault throws.
    /// </summary>
    public void ResetData(bool quiet = false)
    {
        this._suppressStateChanged = quiet;

        try {
            this.SelectedIndex.SetToDefault();
        } finally {
            this._suppressStateChanged = false;
        }
    }
}
