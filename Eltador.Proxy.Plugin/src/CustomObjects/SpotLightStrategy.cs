/*
 * Extends the IES light editing strategy with a spot light's beam angle and luminous intensity.
 * The angle is shown in degrees while the light stores it in radians.
 */
using Eltador.Cad.CustomObjects;
using Eltador.EltadorSettings;

namespace Eltador.Proxy.Plugin.CustomObjects
{
    public class SpotLightStrategy : IesLightEditStrategy
    {
        public ICurrentSingleSetting<double> BeamAngle { get; } = new DummySetting<double>();
        public ICurrentSingleSetting<double> LuminousIntensity { get; } = new DummySetting<double>();

        public SpotLightStrategy(LightEditViewModel lightEditViewModel, IInteractionProvider interactionProvider, SpotLight spotLight)
            : base(lightEditViewModel, interactionProvider, spotLight)
        {
            // The stored angle is converted from radians for display, so a stored value of π/2
            // shows as 90.
            BeamAngle.SerializedValue = Calculator.RadianToDegree(spotLight.BeamAngle);
            LuminousIntensity.SerializedValue = spotLight.LuminousIntensity;
            BeamAngle.PropertyChanged += (_, _) => UpdateLightData();
            LuminousIntensity.PropertyChanged += (_, _) => UpdateLightData();
        }

        private void UpdateLightData()
        {
            // The degree setting is converted back to radians before the new SpotLight is
            // assigned, so 90 becomes about 1.5708.
            LightEditViewModel.EditedObject = new SpotLight
            {
                BeamAngle = Calculator.DegreeToRadian(BeamAngle.ActiveValue),
                LuminousIntensity = LuminousIntensity.ActiveValue
            };
        }
    }
}
