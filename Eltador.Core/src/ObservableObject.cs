using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Eltador
{
    /// <summary>
    /// ObservableObject class. Provides change notification framework for INotifyPropertyChanged and various utility methods.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// The property changed.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Sets the property.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyVariable">The property variable.</param>
        /// <param name="value">The value.</param>
        /// <param name="comparer">The comparer.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        protected bool SetProperty<T>(ref T propertyVariable, T value, IEqualityComparer<T> comparer, [CallerMemberName] string propertyName = "")
        {
            // The comparer decides what counts as a change. A case-insensitive string comparer,
            // for example, treats "A" to "a" as no change, so no notice is raised.
            var hasChanged = !comparer.Equals(propertyVariable, value);
            if (hasChanged)
            {
                // The field is written before notifying, so handlers already read the new value.
                propertyVariable = value;
                RaisePropertyChanged(propertyName);
            }
            return hasChanged;
        }

        /// <summary>
        /// Sets the property.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyVariable">The property variable.</param>
        /// <param name="value">The value.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        protected bool SetProperty<T>(ref T propertyVariable, T value, [CallerMemberName] string propertyName = "")
        {
            // The name is passed on explicitly. Otherwise the inner overload's CallerMemberName
            // would fill in "SetProperty".
            return SetProperty(ref propertyVariable, value, EqualityComparer<T>.Default, propertyName);
        }

        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void RaisePropertyChanged(string propertyName)
        {
            // The virtual hook runs before external subscribers, so derived classes can update
            // dependent state first.
            OnPropertyChanged(propertyName);
            // The local copy keeps a concurrent unsubscribe between the null check and Invoke from
            // causing a null dereference.
            var eventHandler = PropertyChanged;
            eventHandler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void OnPropertyChanged(string propertyName) { }

        /// <summary>
        /// Looks up the public property with the specified name on this object.
        /// This method does not exist in a Release build.
        /// </summary>
        [Conditional("DEBUG")]
        [System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("AssemblyLoadTrimming", "IL2026", Justification = "Not used in NativeAOT release builds")]
        public void VerifyPropertyName(string? propertyName)
        {
            // Calls to this method, including evaluation of their arguments, are compiled away
            // unless DEBUG is defined. A null or empty name is skipped before any lookup.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }
            _ = TypeDescriptor.GetProperties(this)[propertyName];
        }
    }
}
