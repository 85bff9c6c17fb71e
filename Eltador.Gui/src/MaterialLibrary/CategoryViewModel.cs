using System;

namespace Eltador.Gui.MaterialLibrary
{
    /// <summary>
    /// A material category with the number of materials the last query found in it.
    /// </summary>
    public class CategoryViewModel
    {
        public CategoryViewModel(Guid id, string name, int count)
        {
            Id = id;
            Name = name;
            Count = count;
        }

        public Guid Id { get; }

        public string Name { get; }

        public int Count { get; }
    }
}
