/*
 * Holds one editable customization value with three parts: an active value, a fixed serialized
 * value that serves as its default, and a flag marking that instances disagree. Assigning the
 * active value raises SettingChanged and clears the flag. It always reports that it can be reset
 * to default and that it is never locked. Writes to the serialized value or to the lock state
 * throw NotSupportedException.
 */
using Eltador.EltadorSettings;
using System;

namespace Eltador.Gui.RendererAssetLibrary
{
    public class AssetCustomizationSetting<T> : ObservableObject, ICurrentSingleSetting<T>
    {
        private T _activeValue;
        private readonly T _serializedValue;
        private bool _isMultiValue;

        public T ActiveValue
        {
            get => _activeValue;
            set
            {
                // The event also fires when the value is unchanged but the setting was
                // multi-value. Picking the value that some instances already have therefore still
                // applies it to all of them.
                if (SetProperty(ref _activeValue, value) || IsMultiValue)
                {
                    IsMultiValue = false;
                    SettingChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public T SerializedValue
        {
            get => _serializedValue;
            set => throw new NotSupportedException();
        }

        public bool CanSetToDefault => true;

        public event EventHandler SettingChanged;

        public bool IsMultiValue
        {
            get => _isMultiValue;
            set => SetProperty(ref _isMultiValue, value);
        }

        public AssetCustomizationSetting(T currentValue, T serializedValue, bool isMultiValue)
        {
            // ActiveValue is assigned before IsMultiValue, so that this assignment cannot clear
            // the flag passed in. No SettingChanged handler can be attached yet.
            ActiveValue = currentValue;
            _serializedValue = serializedValue;
            IsMultiValue = isMultiValue;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName == nameof(ActiveValue))
            {
                IsMultiValue = false;
            }
        }

        /// <summary>
        /// Resetting goes through the ActiveValue setter, so it raises SettingChanged and clears
        /// the multi-value flag just as a user edit does.
        /// </summary>
        public bool SetToDefault()
        {
            ActiveValue = SerializedValue;
            return true;
        }

        public bool IsLocked
        {
            get => false;
            set => throw new NotSupportedException();
        }
    }
}
