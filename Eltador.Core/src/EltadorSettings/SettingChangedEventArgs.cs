namespace Eltador.EltadorSettings
{
    using System;

    /// <summary>
    /// Event arguments when a setting has changed.
    /// </summary>
    public class SettingChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets <see cref="Type"/> of the changed setting.
        /// </summary>
        public Type SettingType { get; }

        /// <summary>
        /// Gets Value of the changed setting.
        /// </summary>
        public object Value { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingChangedEventArgs"/> class. 
        /// </summary>
        /// <param name="type">
        /// <see cref="Type"/> of the changed setting.
        /// </param>
        /// <param name="value"> Value of the changed setting. </param>
        public SettingChangedEventArgs(Type type, ISingleValueObject value)
        {
            this.SettingType = type;
            // Only the unwrapped value is kept, not the wrapper object, so the value argument must
            // not be null or this throws a NullReferenceException.
            this.Value = value.Value;

        }
    }
}
