/*
 * Exposes a linear light's length and luminous intensity as editable settings. Every change to
 * either one replaces the owning view model's EditedObject with a new LinearLight.
 */
using Eltador.Cad.CustomObjects;
using Eltador.EltadorSettings;

namespace Eltador.Proxy.Plugin.CustomObjects
{
    public class LinearLightStrategy : LightEditStrategy
    {
        public ICurrentSingleSetting<double> Length { get; } = new DummySetting<double>();
        public ICurrentSingleSetting<double> LuminousIntensity { get; } = new DummySetting<double>();

        public LinearLightStrategy(LightEditViewModel lightEditViewModel, LinearLight linearLight)
            : base(lightEditViewModel)
        {
            Length.ActiveValue = linearLight.Length;
            LuminousIntensity.ActiveValue = linearLight.LuminousIntensity;
            // The handlers are attached after the values are seeded, so the initial assignments do
            // not rebuild the light.
            Length.PropertyChanged += (_, _) => UpdateLightData();
            LuminousIntensity.PropertyChanged += (_, _) => UpdateLightData();
        }

        private void UpdateLightData()
        {
            LightEditViewModel.EditedObject = new LinearLight
            {
                LuminousIntensity = LuminousIntensity.ActiveValue,
                Length = Length.ActiveValue
            };
        }
    }
}
