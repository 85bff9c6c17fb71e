/*
 * Wraps a SettingsProjection, which holds typed settings data and a set of types marked as
 * explicitly owned, with cached and observable per-type accessors. GetSetting builds one
 * Setting<T> per type on first request and loads it from the projection. A change on that accessor
 * marks the type owned and writes the value back, and value changes are raised again as
 * SettingChanged. GetSettingsProjection exports all of the data or a scoped copy.
 * SetSettingsProjection imports values and ownership, and it routes them through live accessors so
 * their listeners fire.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Eltador.EltadorSettings
{
    public class ObservableSettingsData
    {
        /// <summary>
        /// This instance is mutated in place, and an unscoped GetSettingsProjection returns it
        /// directly.
        /// </summary>
        private readonly SettingsProjection _projection;

        public ObservableSettingsData(SettingsProjection projection)
        {
            _projection = projection;
        }

        public event EventHandler<SettingChangedEventArgs> SettingChanged;
        /// <summary>
        /// One accessor per type, so the handlers in GetSetting are attached only once and every
        /// caller shares the same object.
        /// </summary>
        private readonly Dictionary<Type, IProjectionSetting> _settingsAccessors = new Dictionary<Type, IProjectionSetting>();

        public ISetting<T> GetSetting<T>() where T : ISingleValueObject
        {
            var settingsType = typeof(T);

            if (_settingsAccessors.TryGetValue(settingsType, out var setting))
            {
                // The cast holds because only a Setting<T> built for typeof(T) is ever stored
                // under that key.
                return (ISetting<T>)setting;
            }

            var accessor = new Setting<T>(_projection);
            // This is subscribed after the constructor's initial load, so creating an accessor
            // does not mark the type as owned, but every later reload or value change does.
            accessor.PropertyChanged += (sender, args) =>
            {
                _projection.OwnedValues.Add(settingsType);
                _projection.SettingsData.Set(accessor.Value);
            };
            accessor.SettingValueChanged += (a, b) =>
            {
                SettingChanged?.Invoke(this, new SettingChangedEventArgs(settingsType, accessor.Value));
            };

            _settingsAccessors[settingsType] = accessor;

            return accessor;
        }

        public TValue GetValue<TSetting, TValue>() where TSetting : ISingleValueObject<TValue>
        {
            return GetSetting<TSetting>().Value.Value;
        }

        /// <summary>
        /// This changes the inner value of the shared value object. If that object raises
        /// PropertyChanged, the accessor marks the type owned and raises SettingChanged.
        /// </summary>
        public void SetValue<TSetting, TValue>(TValue value) where TSetting : ISingleValueObject<TValue>
        {
            var setting = GetSetting<TSetting>().Value;
            setting.Value = value;
        }

        public SettingsProjection GetSettingsProjection(ISet<Type> settingsScope = null)
        {
            if (settingsScope == null)
            {
                return _projection;
            }

            // The set is copied before intersecting so the scoped result never shrinks the
            // ownership set of the live projection.
            var ownedValues = new HashSet<Type>(_projection.OwnedValues);
            ownedValues.IntersectWith(settingsScope);

            var data = new SettingsData();

            foreach (var item in _projection.SettingsData.AllData)
            {
                if (settingsScope.Contains(item.Key))
                {
                    data.Set(item.Key, item.Value);
                }
            }

            return new SettingsProjection
            {
                SettingsData = data,
                OwnedValues = ownedValues
            };
        }

        /// <summary>
        /// A type counts as explicit once it has been changed through its accessor, or imported as
        /// owned by SetSettingsProjection.
        /// </summary>
        public bool HasExplicitValue<TSetting>() where TSetting : ISingleValueObject
        {
            return _projection.OwnedValues.Contains(typeof(TSetting));
        }
        
        public void SetSettingsProjection(SettingsProjection projection, ISet<Type> settingsScope = null)
        {
            if (settingsScope == null)
            {
                // The default scope is the union of both key sets, so types present only in the
                // current data are visited too. Such a type keeps its value but loses ownership
                // unless the incoming projection owns it.
                settingsScope = new HashSet<Type>(projection.SettingsData.AllData.Keys.Concat(_projection.SettingsData.AllData.Keys));
            }
            foreach (var type in settingsScope)
            {
                var owned = projection.OwnedValues.Contains(type);

                // Types with a live accessor are reloaded through it so subscribers hear the
                // change, and all other types are written straight into the data.
                if (_settingsAccessors.TryGetValue(type, out var setting))
                {
                    setting.SetValueFromProjection(projection);
                }
                else if (projection.SettingsData.AllData.TryGetValue(type, out var value))
                {
                    _projection.SettingsData.Set(type, value);    
                }

                // This must come after the reload, because the accessor's PropertyChanged handler
                // adds the type to OwnedValues. This step then makes ownership match the incoming
                // projection.
                if (owned)
                {
                    _projection.OwnedValues.Add(type);
                }
                else
                {
                    _projection.OwnedValues.Remove(type);
                }
            }
        }

        /// <summary>
        /// Lets the import loop reload accessors stored without their generic type.
        /// </summary>
        private interface IProjectionSetting
        {
            void SetValueFromProjection(SettingsProjection projection);
        }

        private class Setting<T> : IProjectionSetting, ISetting<T>, INotifyPropertyChanged where T : ISingleValueObject
        {
            public T Value { get; private set; }

            public Setting(SettingsProjection projection)
            {
                SetValueFromProjection(projection);
            }

            public void SetValueFromProjection(SettingsProjection projection)
            {
                // The previous inner value is captured before the swap so the comparison below can
                // detect a real change.
                object oldValue = Value is { } ? Value.Value : null;

                if (Value != null)
                {
                    // Detaches from the outgoing value object so later edits to it no longer reach
                    // this accessor.
                    PropertyChangedEventManager.RemoveHandler(Value, PropagatePropertyChanged, string.Empty);
                }

                projection.SettingsData.TryGetValue(out T setting);

                Value = setting;

                PropertyChangedEventManager.AddHandler(Value, PropagatePropertyChanged, string.Empty);

                // SettingValueChanged fires only when the inner values differ by object.Equals.
                // For example, reloading 5 over 5 raises only PropertyChanged.
                if (!object.Equals(Value.Value, oldValue))
                {
                    RaiseSettingValueChanged();
                }

                RaisePropertyChanged();
            }

            /// <summary>
            /// An empty property name passed to PropertyChangedEventManager means a change to any
            /// property of the value object triggers both events.
            /// </summary>
            private void PropagatePropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                RaiseSettingValueChanged();
                RaisePropertyChanged();
            }

            private void RaisePropertyChanged()
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }

            private void RaiseSettingValueChanged()
            {
                SettingValueChanged?.Invoke(this, EventArgs.Empty);
            }

            public event PropertyChangedEventHandler PropertyChanged;
            public event EventHandler SettingValueChanged;
        }
    }
}
