/*
 * Puts a lock in front of a value source. Unlocked, ActiveValue reads the source, and writes go
 * through SerializedValue into it; locked, writes change only a private copy. SerializedValue
 * caches what was last written to or adopted from the source, and swapping the source with
 * SetValueSource adopts the new source's value.
 */
using System.ComponentModel;
namespace Eltador.EltadorSettings
{
    public class SingleValueObjectDependentProperty<T> : ObservableObject, ICurrentSingleSetting<T>
    {
        private ISingleValueObject<T> _valueSource;
        private bool _isLocked;
        private T _serializedValue;
        private T _lockedValue;

        public SingleValueObjectDependentProperty(ISingleValueObject<T> valueSource)
        {
            SetValueSource(valueSource);
        }

        public void SetValueSource(ISingleValueObject<T> valueSource)
        {
            _valueSource = valueSource;
            // _valueSource must be assigned first, because adopting a new value writes it back
            // into the source.
            SetSerializedValueIfNew(_valueSource.Value);
            RaisePropertyChanged(nameof(ActiveValue));
        }

        public bool IsLocked
        {
            get => _isLocked;
            set
            {
                if (SetProperty(ref _isLocked, value) && !value)
                {
                    // Unlocking switches reads from the locked copy back to the source, so
                    // listeners are told ActiveValue may have changed.
                    RaisePropertyChanged(nameof(ActiveValue));
                }
            }
        }

        public T SerializedValue
        {
            get => _serializedValue;
            set
            {
                if (SetSerializedValueIfNew(value))
                {
                    RaisePropertyChanged(nameof(ActiveValue));
                }
            }
        }

        private bool SetSerializedValueIfNew(T value)
        {
            if (SetProperty(ref _serializedValue, value))
            {
                // A new serialized value also overwrites the locked copy, so a later lock starts
                // from that value.
                _lockedValue = _serializedValue;
                _valueSource.Value = _serializedValue;
                return true;
            }
            return false;
        }


        public T ActiveValue
        {
            get => IsLocked ? _lockedValue : _valueSource.Value;
            set
            {
                if (IsLocked)
                {
                    SetProperty(ref _lockedValue, value);
                }
                else
                {
                    SerializedValue = value;
                }
            }
        }


        public bool CanSetToDefault => true;
        public bool SetToDefault()
        {
            // This goes through ActiveValue, so while locked the default replaces only the locked
            // copy and the source keeps its value.
            ActiveValue = _valueSource.DefaultValue;
            return true;
        }
    }
}
