namespace LightEditing
{
    using System.ComponentModel;


    /// <summary>
    ///   View model for a property that is never locked and cannot be locked.
    /// </summary>
    /// <typeparam name="PropertyType">Type of the contained delegated state.</typeparam>
    public class ObservableValue<PropertyType> : ViewModelBase, IValueHolder<PropertyType>, INotifyPropertyChanged
    {
        private PropertyType activeValue;

        public ObservableValue()
        {
        }

        /// <summary>
        /// Alias of ActiveValue over the same field, so there is one stored value and reads and
        /// writes through either name match.
        /// </summary>
        public PropertyType SerializedValue
        {
            get
            {
                return this.ActiveValue;
            }

            set
            {
                this.ActiveValue = value;
            }
        }

        public PropertyType ActiveValue
        {
            get
            {
                return this.activeValue;
            }

            set
            {
                // Changes go through SetField, the shared base setter, as with other view model
                // properties.
                this.SetField(ref this.activeValue, value);
            }
        }

        public bool IsLocked
        {
            get
            {
                return false;
            }

            // Locking is unsupported: any assignment throws NotSupportedException, even assigning
            // false.
            set
            {
                throw new System.NotSupportedException();
            }
        }
    }
}
