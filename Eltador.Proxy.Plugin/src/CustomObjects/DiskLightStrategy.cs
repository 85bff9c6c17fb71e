/*
 * Edits a disk light through two settings that start from the given light's values. Any change to
 * either setting builds a new DiskLight from both current values and assigns it to EditedObject,
 * which then previews or saves it.
 */
using Eltador.Cad.CustomObjects;
using Eltador.EltadorSettings;

namespace Eltador.Proxy.Plugin.CustomObjects
{
	public class DiskLightStrategy : LightEditStrategy
	{
		public ICurrentSingleSetting<double> LightSourceRadius { get; } = new DummySetting<double>();
		public ICurrentSingleSetting<double> LuminousPower { get; } = new DummySetting<double>();

		public DiskLightStrategy(LightEditViewModel lightEditViewModel, DiskLight diskLight) : base(lightEditViewModel)
		{
			LightSourceRadius.ActiveValue = diskLight.LightSourceRadius;
			LuminousPower.ActiveValue = diskLight.LuminousPower;

			// The handlers are attached after the initial values are set, so filling the settings
			// in the constructor triggers no update.
			LightSourceRadius.PropertyChanged += (sender, args) => UpdateLightData();
			LuminousPower.PropertyChanged += (sender, args) => UpdateLightData();
		}

		private void UpdateLightData()
		{
			LightEditViewModel.EditedObject = new DiskLight
			{
				LightSourceRadius = LightSourceRadius.ActiveValue,
				LuminousPower = LuminousPower.ActiveValue
			};
		}
	}
}
