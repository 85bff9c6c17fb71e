/*
 * Holds one observable value with a default fixed at construction. Only Value is a data member, so
 * DefaultValue is not serialized, and SetToDefault restores the value given to the constructor.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Eltador.EltadorSettings
{
    [Serializable]
    [DataContract]
    public class SingleValueObject<T> : ObservableObject, ISingleValueObject<T>
    {
        private T _value;

        [DataMember]
        public T Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        /// <summary>
        /// Boxes Value for callers that only know the non-generic interface.
        /// </summary>
        [IgnoreDataMember]
        object ISingleValueObject.Value => Value;

        [IgnoreDataMember]
        public T DefaultValue { get; }

        public SingleValueObject(T defaultValue = default(T))
        {
            DefaultValue = defaultValue;
            Value = defaultValue;
        }

        public void SetToDefault()
        {
            Value = DefaultValue;
        }
    }
}
