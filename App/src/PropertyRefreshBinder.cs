using System.ComponentModel;

namespace App
{
    /// <summary>
    /// Refreshes the target when the watched property of the source changes.
    /// </summary>
    public class PropertyRefreshBinder
    {
        public PropertyRefreshBinder(IPropertySource properties, IRefreshTarget target)
        {
            properties.PropertyChanged += OnPropertyChanged;

            // The handler captures the target, so the binder keeps it alive for as long as the
            // source holds this subscription; nothing unsubscribes.
            void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
            {
                // Any other property change is ignored.
                if (args.PropertyName == EmbeddedStrings.GetString(13098))
                {
                    target.Refresh();
                }
            }
        }
    }
}
