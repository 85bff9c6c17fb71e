/*
 * Holds a setting's serialized value and the value in effect, which differ only while the setting
 * is locked. Change notifications for SerializedValue are queued through the owner instead of
 * being raised at once. Lock changes and locked edits raise their notifications immediately.
 */
using System.Collections.Generic;

namespace Eltador.EltadorSettings
{
    public class StandardSetting<T> : ObservableObject, ICurrentSingleSetting<T>
    {
        protected readonly ISettingsOwner Owner;
        private T _activeValue;
        private bool _isLocked;
        private T _serializedValue;
        private readonly T _defaultValue;

        public bool CanSetToDefault { get; }

        /// <summary>
        /// Without a default, CanSetToDefault stays false and SetToDefault does nothing.
        /// </summary>
        public StandardSetting(ISettingsOwner owner)
        {
            Owner = owner;
        }

        public StandardSetting(ISettingsOwner owner, T defaultValue)
            : this(owner)
        {
            _defaultValue = defaultValue;
            CanSetToDefault = true;
        }

        public T SerializedValue
        {
            get => _serializedValue;
            set
            {
                // Setting an equal value neither updates the fields nor queues any notification.
                if (!EqualityComparer<T>.Default.Equals(_serializedValue, value))
                {
                    // The lock state is captured now so the queued notification matches the change
                    // actually made, even if IsLocked changes before the owner runs the queue.
                    var changeActiveValue = !IsLocked;
                    _serializedValue = value;
                    if (changeActiveValue)
                    {
                        _activeValue = value;
                    }

                    Owner.QueueTriggers(() =>
                    {
                        RaisePropertyChanged(nameof(SerializedValue));
                        if (changeActiveValue)
                        {
                            RaisePropertyChanged(nameof(ActiveValue));
                        }
                    });
                }
            }
        }

        public T ActiveValue
        {
            get => _activeValue;
            set
            {
                if (IsLocked)
                {
                    SetProperty(ref _activeValue, value);
                }
                else
                {
                    SerializedValue = value;
                }
            }
        }

        public bool IsLocked
        {
            get => _isLocked;
            set
            {
                if (SetProperty(ref _isLocked, value) && !value)
                {
                    // Unlocking drops any locked edit: with serialized 5 and a locked edit to 7,
                    // unlocking sets ActiveValue back to 5.
                    SetProperty(ref _activeValue, _serializedValue, nameof(ActiveValue));
                }
            }
        }

        public bool SetToDefault()
        {
            if (CanSetToDefault)
            {
                ActiveValue = _defaultValue;
            }
            return CanSetToDefault;
        }
    }
}
