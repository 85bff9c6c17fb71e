/*
 * Exposes one setting of ObservableSettingsData as an ICurrentSingleSetting whose ActiveValue,
 * SerializedValue and lock state come from a SingleValueObjectDependentProperty. The wrapper
 * listens to the ISetting, and whenever the setting reports a change it points the dependent
 * property at the setting's current value object. At the same time it forwards the dependent
 * property's own change events to its listeners.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Eltador.EltadorSettings
{
    public static class SettingsPropertyCreator
    {
        public static ICurrentSingleSetting<TValue> CreateProperty<TSetting, TValue>(this ObservableSettingsData data)
            where TSetting : ISingleValueObject<TValue>
        {
            var setting = data.GetSetting<TSetting>();
            return new SettingAwareProperty<TSetting, TValue>(setting);
        }

        private class SettingAwareProperty<TSetting, TValue> : ObservableObject, ICurrentSingleSetting<TValue>
            where TSetting : ISingleValueObject<TValue>
        {
            private ISetting<TSetting> _settingValueSource;
            private readonly SingleValueObjectDependentProperty<TValue> _dependentProperty;

            public SettingAwareProperty(ISetting<TSetting> setting)
            {
                _dependentProperty = new SingleValueObjectDependentProperty<TValue>(setting.Value);
                // Forwarding keeps the wrapper's listeners informed of every change the dependent
                // property raises.
                _dependentProperty.PropertyChanged += (sender, args) => RaisePropertyChanged(args.PropertyName);
                _settingValueSource = setting;
                // The weak event manager does not keep this wrapper alive through the setting, and
                // the empty property name subscribes to every property change of the setting.
                PropertyChangedEventManager.AddHandler(_settingValueSource, SettingValueSourceOnChanged, string.Empty);
            }

            private void SettingValueSourceOnChanged(object sender, EventArgs e)
            {
                _dependentProperty.SetValueSource(_settingValueSource.Value);
            }

            public TValue SerializedValue { get => _dependentProperty.SerializedValue; set => _dependentProperty.SerializedValue = value; }
            public TValue ActiveValue { get => _dependentProperty.ActiveValue; set => _dependentProperty.ActiveValue = value; }
            public bool IsLocked { get => _dependentProperty.IsLocked; set => _dependentProperty.IsLocked = value; }
            public bool CanSetToDefault => true;
            public bool SetToDefault() => _dependentProperty.SetToDefault();
        }
    }
}
