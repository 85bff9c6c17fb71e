/*
 * View model for one submesh/material slot whose albedo color can be customized across one or more
 * placed assets. The constructor tallies each placed asset's current color to pick an initial
 * value and detect disagreement, then wraps it in an AssetCustomizationSetting whose changes flow
 * back through OnSettingChanged. GetData turns a non-default color into a partial material
 * override, and ResetData restores the default, optionally without raising StateChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

using Eltador.Assets.Customization;
using Eltador.FileFormats.AssetFormat;
using Eltador.Materials;

namespace Eltador.Gui.RendererAssetLibrary;

public class PartialAssetCustomizationViewModel : ObservableObject, IAssetMaterialCustomizationViewModel
{
    public event System.EventHandler? StateChanged;
    private bool _suppressStateChanged;
    
    /// <summary>
    /// Null unless the customization lists AlbedoColor as customizable.
    /// </summary>
    public AssetCustomizationSetting<System.Windows.Media.Color> AlbedoColor { get; }

    public (short submesh, short material) SubmeshKey { get; }
    public int Index { get; init; }

    /// <summary>
    /// Builds a new brush on each read from the active color; white when no color setting exists.
    /// </summary>
    public System.Windows.Media.Brush PreviewBrush
    {
        get {
            if (AlbedoColor is not null) {
                return new System.Windows.Media.SolidColorBrush(AlbedoColor.ActiveValue);
            }

            return System.Windows.Media.Brushes.White;
        }
    }

    public bool IsCustomized => AlbedoColor is not null && AlbedoColor.ActiveValue != DefaultColor;
    public bool IsMultiValue => AlbedoColor.IsMultiValue;
    public System.Windows.Media.Color DefaultColor { get; }

    /// <summary>
    /// Counts how many placed assets use each distinct linear RGB color.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<(float r, float g, float b), int> _uniqueColors = new();
    
    public PartialAssetCustomizationViewModel((short submesh, short material) submeshKey,
                                              ExportedMaterial originalMaterial,
                                              PartialAssetMaterialCustomization customization,
                                              System.Collections.Generic.IEnumerable<PlacedAssetPartialMaterial?> placedAssetConfigurations)
    {
        this.SubmeshKey = submeshKey;
        // The default is the original material's diffuse color in linear ScRgb, fully opaque.
        this.DefaultColor = System.Windows.Media.Color.FromScRgb(1.0f,
                                           originalMaterial.Material.diffuseColorR,
                                          originalMaterial.Material.diffuseColorG,
                                          originalMaterial.Material.diffuseColorB);

        if (customization.CustomizableProperties.Contains(AssetMaterialProperty.AlbedoColor)) {
            foreach (var materialConfiguration in placedAssetConfigurations) {
                // An asset without a stored override counts as having the default color.
                var tuple = materialConfiguration.HasValue ?
                    (materialConfiguration.Value.Albedo_R, materialConfiguration.Value.Albedo_G, materialConfiguration.Value.Albedo_B) :
                    (this.DefaultColor.ScR, this.DefaultColor.ScG, this.DefaultColor.ScB);

                if (this._uniqueColors.ContainsKey(tuple)) {
                    this._uniqueColors[tuple]++;
                } else {
                    this._uniqueColors[tuple] = 1;
                }
            }

            // With no placed assets, the initial color stays the default.
            var color = DefaultColor;

            if (this._uniqueColors.Count > 0) {
                // The first key enumerated becomes the shown color; for example red, red, blue
                // gives counts {red: 2, blue: 1}, initial red, and multi-value true.
                var firstKey = this._uniqueColors.Keys.First();
                color = System.Windows.Media.Color.FromScRgb(1.0f, firstKey.r, firstKey.g, firstKey.b);
            }

            // On runtime major version 7 only, both colors are rebuilt from their 8-bit ARGB
            // channels, dropping the floating-point ScRgb precision they were created with.
            if (Environment.Version.Major == 7) {
                color = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
                this.DefaultColor = System.Windows.Media.Color.FromArgb(this.DefaultColor.A, this.DefaultColor.R, this.DefaultColor.G, this.DefaultColor.B);
            }

            this.AlbedoColor = new AssetCustomizationSetting<System.Windows.Media.Color>(color, this.DefaultColor, this._uniqueColors.Count > 1);
            this.AlbedoColor.SettingChanged += this.OnSettingChanged;
        }
    }

    /// <summary>
    /// Suppression only affects StateChanged; property notifications for the bindings are still
    /// raised during a quiet reset.
    /// </summary>
    private void OnSettingChanged(object? sender, System.EventArgs e)
    {
        if (!_suppressStateChanged) {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        if (sender == this.AlbedoColor) {
            RaisePropertyChanged(nameof(this.PreviewBrush));
        }
        
        RaisePropertyChanged(nameof(this.IsMultiValue));
        RaisePropertyChanged(nameof(this.IsCustomized));
    }
    
    public ((short submesh, short material) key, IMaterialCustomizationData material)? GetData()
    {
        // Nothing to do if no color was changed...
        if (this.AlbedoColor is null || this.AlbedoColor.ActiveValue == this.DefaultColor) {
            return null;
        }
        
        // The override stores the active color's linear ScRgb channels; alpha is not written.
        return (this.SubmeshKey, new PlacedAssetPartialMaterial()
                                 {
                                     Albedo_R = this.AlbedoColor.ActiveValue.ScR,
                                     Albedo_G = this.AlbedoColor.ActiveValue.ScG,
                                     Albedo_B = this.AlbedoColor.ActiveValue.ScB
                                 });

    }

    /// <summary>
    /// The finally block restores the flag even if SetToDefault throws, so later changes report
    /// StateChanged again.
    /// </summary>
    public void ResetData(bool quiet = false)
    {
        this._suppressStateChanged = quiet;

        try {
            this.AlbedoColor?.SetToDefault();
        } finally {
            this._suppressStateChanged = false;
        }
    }
}
