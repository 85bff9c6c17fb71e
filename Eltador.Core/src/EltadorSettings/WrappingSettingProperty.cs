/*
 * Presents a value reached through a getter and a setter delegate as a single setting. Reads and
 * writes go through the delegates, while locking, serialized values and resetting to defaults are
 * not supported.
 */
using System;
using Unity;

namespace Eltador.EltadorSettings;

public class WrappingSettingProperty<T> : ObservableObject, ICurrentSingleSetting<T>
{
    private readonly Action<T> _setter;
    private readonly Func<T> _getter;

    public WrappingSettingProperty(Action<T> setter, Func<T> getter)
    {
        _setter = setter;
        _getter = getter;
    }

    public T SerializedValue
    {
        // Always the default of T; assigning a value throws.
        get => default;
        set => throw new NotSupportedException();
    }

    public T ActiveValue
    {
        get => _getter.Invoke();
        set
        {
            _setter.Invoke(value);
            // Notifies after every write, even when the value has not changed, because no
            // comparison is made.
            RaisePropertyChanged(nameof(ActiveValue));
        }
    }

    public bool IsLocked
    {
        get => false;
        set => throw new NotSupportedException();
    }

    public bool CanSetToDefault => false;

    public bool SetToDefault()
    {
        return false;
    }
}
