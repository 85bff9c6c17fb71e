/*
 * Exposes a spherical light's source radius and luminous intensity as editable settings. Whenever
 * either one changes, the owning view model's EditedObject is replaced with a new SphericalLight.
 */
using Eltador.Cad.CustomObjects;
using Eltador.EltadorSettings;

namespace Eltador.Proxy.Plugin.CustomObjects
{
    public class SphericalLightStrategy : LightEditStrategy
    {
        public ICurrentSingleSetting<double> LightSourceRadius { get; } = new DummySetting<double>();
        public ICurrentSingleSetting<double> LuminousIntensity { get; } = new DummySetting<double>();

        public SphericalLightStrategy(LightEditViewModel lightEditViewModel, SphericalLight sphericalLight)
            : base(lightEditViewModel)
        {
            LightSourceRadius.ActiveValue = sphericalLight.LightSourceRadius;
            LuminousIntensity.ActiveValue = sphericalLight.LuminousIntensity;
            // Subscribing only after the values are seeded keeps construction from assigning
            // EditedObject.
            LightSourceRadius.PropertyChanged += (_, _) => UpdateLightData();
            LuminousIntensity.PropertyChanged += (_, _) => UpdateLightData();
        }

        private void UpdateLightData()
        {
            // Only the two edited properties are set on the new light; any other property keeps
            // the value from the parameterless constructor.
            LightEditViewModel.EditedObject = new SphericalLight
            {
                LuminousIntensity = LuminousIntensity.ActiveValue,
                LightSourceRadius = LightSourceRadius.ActiveValue
            };
        }
    }
}
