/*
 * Two editor view models expose a rectangular or spot light's settings as observable values and
 * write each edit back to the light being edited. Each constructor seeds its values from the given
 * light, converting lengths or angles to display form, and only then subscribes its change
 * handlers. Every handler clones the provider's current light data, sets one field on the copy and
 * assigns the copy back, so other fields keep whatever the provider held at that moment.
 */
using Eltador.Sketchup.Plugin.Export;

namespace LightEditing
{
    /// <summary>
    /// Holds width, length and luminous power for a rectangular light; width and length pass
    /// through display and model length conversion on the way in and out.
    /// </summary>
    public class RectangularLightProperties : EditorServiceBase
    {
        private readonly IValueHolder<double> width =
            new ObservableValue<double>();
        private readonly IValueHolder<double> length =
            new ObservableValue<double>();
        private readonly IValueHolder<double> luminousPower =
            new ObservableValue<double>();

        public RectangularLightProperties(ILightEditor lightEditor,
            Logger2 logger,
            SketchupRectangularLight light)
            : base(lightEditor, logger)
        {
            // Values are set before their handlers are attached, so seeding from the light does
            // not write back to the provider.
            Width.ActiveValue = UnitConverter.ToDisplayLength(
                light.Width);
            Length.ActiveValue = UnitConverter.ToDisplayLength(
                light.Length);
            Width.PropertyChanged += OnWidthValueChanged;
            Length.PropertyChanged += OnLengthValueChanged;
            LuminousPower.ActiveValue = light.Luminosity;
            LuminousPower.PropertyChanged += OnLuminousPowerValueChanged;
        }

        public IValueHolder<double> Width => width;

        public IValueHolder<double> Length => length;

        public IValueHolder<double> LuminousPower => luminousPower;

        private void OnWidthValueChanged(object sender, 
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            // If the cloned provider data is not a rectangular light, the edit is silently
            // dropped; the provider's existing object is never modified in place, only replaced by
            // the edited copy.
            if (EditedLightProvider.LightData.Clone() is
                SketchupRectangularLight light)
            {
                light.Width =
                    UnitConverter.ToModelLength(Width.ActiveValue);
                EditedLightProvider.LightData = light;
            }
        }

        private void OnLengthValueChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (EditedLightProvider.LightData.Clone() is
                SketchupRectangularLight light)
            {
                light.Length =
                    UnitConverter.ToModelLength(Length.ActiveValue);
                EditedLightProvider.LightData = light;
            }
        }

        private void OnLuminousPowerValueChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (EditedLightProvider.LightData.Clone() is
                SketchupRectangularLight light)
            {
                // Luminosity is copied as is, with no unit conversion, unlike width and length.
                light.Luminosity = LuminousPower.ActiveValue;
                EditedLightProvider.LightData = light;
            }
        }
    }

    /// <summary>
    /// Spot light counterpart holding beam angle and luminous intensity; only the angle passes
    /// through display and model conversion.
    /// </summary>
    public class SpotLightProperties : SpotLightPropertyEditorBase
    {
        private readonly IValueHolder<double> beamAngle =
            new ObservableValue<double>();
        private readonly IValueHolder<double> luminousIntensity =
            new ObservableValue<double>();

        public SpotLightProperties(ILightEditor lightEditor,
            Logger2 logger,
            SketchupSpotLight light)
            : base(lightEditor, logger)
        {
            BeamAngle.ActiveValue = AngleConverter.ToDisplayAngle(
                light.BeamAngle);
            BeamAngle.PropertyChanged += OnBeamAngleValueChanged;
            LuminousIntensity.ActiveValue = light.Luminosity;
            LuminousIntensity.PropertyChanged += OnLuminousIntensityValueChanged;
        }

        public IValueHolder<double> BeamAngle => beamAngle;

        public IValueHolder<double> LuminousIntensity => luminousIntensity;

        private void OnBeamAngleValueChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a notification whose property name matches this table entry updates the beam
            // angle, and any other notification is ignored, whereas the other handlers react to
            // every notification.
            if (e.PropertyName == 
                StringTable.GetString2(3025))
            {
                if (EditedLightProvider.LightData.Clone() is
                    SketchupSpotLight light)
                {
                    light.BeamAngle = AngleConverter
                        .ToModelAngle(BeamAngle.ActiveValue);
                    EditedLightProvider.LightData = light;
                }
            }
        }

        private void OnLuminousIntensityValueChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Same clone, modify and replace pattern; if the provider data is not a spot light, it
            // is left unchanged.
            if (EditedLightProvider.LightData.Clone() is
                SketchupSpotLight light)
            {
                light.Luminosity = LuminousIntensity.ActiveValue;
                EditedLightProvider.LightData = light;
            }
        }
    }
}
