namespace Eltador.Cad.CustomObjects
{
    /// <summary>
    /// Provides data for the <see cref="ICadCustomObjects.SelectedObjectChanged" /> event.
    /// </summary>
    public sealed class SelectedObjectChangedEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Gets the data of the selected custom object; null when no custom object is selected.
        /// </summary>
        public CustomObject CustomObjectData { get; init; }

        /// <summary>
        /// Gets a value for whether <see cref="ICadCustomObjects.EnterEditToolAsync"/> may be called
        /// for the selection.
        /// </summary>
        public bool CanActivateEditTool { get; init; }
    }
}
