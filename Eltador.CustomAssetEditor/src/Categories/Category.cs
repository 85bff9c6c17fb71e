using System;

namespace Eltador.CustomAssetEditor.Categories
{
    /// <summary>
    /// A category of the project directory's assets, as stored in its categories index file. Name and Icon raise
    /// change notifications, which CategoryProvider records as unsaved edits.
    /// </summary>
    public class Category : ObservableObject
    {
        private string _name;
        private string _icon;

        public Guid Id { get; set; }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// Path of the category's icon image; null for none.
        /// </summary>
        public string Icon
        {
            get => _icon;
            set => SetProperty(ref _icon, value);
        }
    }
}
