/*
 * Exposes a rectangular light's width, length and luminous power as editable settings. Any change
 * to one of them replaces the owning view model's EditedObject with a new RectangularLight built
 * from all three current values.
 */
using Eltador.Cad.CustomObjects;
using Eltador.EltadorSettings;

namespace Eltador.Proxy.Plugin.CustomObjects
{
    public class RectangularLightStrategy : LightEditStrategy
    {
        public ICurrentSingleSetting<double> Width { get; } = new DummySetting<double>();
        public ICurrentSingleSetting<double> Length { get; } = new DummySetting<double>();
        public ICurrentSingleSetting<double> LuminousPower { get; } = new DummySetting<double>();

        public RectangularLightStrategy(LightEditViewModel lightEditViewModel, RectangularLight rectangularLight)
            : base(lightEditViewModel)
        {
            Width.ActiveValue = rectangularLight.Width;
            Length.ActiveValue = rectangularLight.Length;
            LuminousPower.ActiveValue = rectangularLight.LuminousPower;
            Width.PropertyChanged += (_, _) => UpdateLightData();
            Length.PropertyChanged += (_, _) => UpdateLightData();
            LuminousPower.PropertyChanged += (_, _) => UpdateLightData();
        }

        private void UpdateLightData()
        {
            // A new object is built on every change, so each edit assigns EditedObject and carries
            // all three current values, not only the one that changed.
            LightEditViewModel.EditedObject = new RectangularLight
            {
                LuminousPower = LuminousPower.ActiveValue,
                Length = Length.ActiveValue,
                Width = Width.ActiveValue
            };
        }
    }
}
