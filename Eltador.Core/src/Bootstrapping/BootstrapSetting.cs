using System;
using System.Reflection;
using Eltador.EltadorSettings;
using Unity;

namespace Eltador.Bootstrapping
{
    /// <summary>
    /// Hands out <see cref="ISetting{T}"/> for any setting type: the accessor of the current
    /// settings (<see cref="ObservableSettingsData.GetSetting{T}"/>), shared by all who ask for it.
    /// </summary>
    public static class BootstrapSetting
    {
        private static readonly MethodInfo GetSettingMethod = typeof(ObservableSettingsData).GetMethod(nameof(ObservableSettingsData.GetSetting));

        /// <summary>
        /// Unity factory for the open generic <see cref="ISetting{T}"/>; <paramref name="type"/> is the requested closed type.
        /// </summary>
        public static object Factory(IUnityContainer container, Type type, string name)
        {
            var settingType = type.GetGenericArguments()[0];
            var settingsData = container.Resolve<ISettingsDataProvider>().CurrentSettingsData;
            return GetSettingMethod.MakeGenericMethod(settingType).Invoke(settingsData, null);
        }
    }
}
