/*
 * Base view model for a tree of BIM items. A node built from a child list becomes the Parent of
 * each child. A node built from an element id has an empty child list. Hover, selection and
 * expansion state are observable properties raised through SetProperty.
 */
using System.Collections.Generic;
using Eltador.Bim;
using Eltador.ExtensionMethods;

namespace Eltador.Gui.Bim
{
    public abstract class HierarchicalBimItemViewModel : ObservableObject
    {
        private bool _isHovered;
        private bool _isSelected;
        private bool _isExpanded;

        public string Name { get; }

        public HierarchicalBimItemViewModel Parent { get; private set; }

        public IReadOnlyCollection<HierarchicalBimItemViewModel> Items { get; }

        public BimElementId? Id { get; }

        protected HierarchicalBimItemViewModel(string name, IList<HierarchicalBimItemViewModel> items)
        {
            Name = name;
            // The cast requires the list to also implement IReadOnlyCollection, as List<T> and
            // arrays do; any other list throws InvalidCastException. A null list leaves Items
            // null, and the parent assignment is skipped.
            Items = (IReadOnlyCollection<HierarchicalBimItemViewModel>) items;

            Items?.ForEach(i => i.Parent = this);
        }

        /// <summary>
        /// Nodes made this way have no children and carry an element id. Nodes from the other
        /// constructor keep Id null.
        /// </summary>
        protected HierarchicalBimItemViewModel(string name, BimElementId id)
        {
            Name = name;
            Items = new List<HierarchicalBimItemViewModel>();
            Id = id;
        }

        public bool IsHovered
        {
            get => _isHovered;
            set => SetProperty(ref _isHovered, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
        
        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }
    }
}
