/*
 * Holds one document with its view items and whether its group is expanded. ProjectName is not
 * stored: it is read from the document's Name each time it is accessed.
 */
using System.Collections.Generic;
using Eltador.Cad.Documents;

namespace Eltador.Gui.ViewManagement
{
    public class DocumentViewsGroup
    {
        public string ProjectName => Document.Name;

        public ICadDocument Document { get; }

        public IEnumerable<ViewItemViewModel> Items { get; }

        public bool IsExpanded { get; set; }

        public DocumentViewsGroup(ICadDocument document, IEnumerable<ViewItemViewModel> items, bool isExpanded)
        {
            Document = document;
            Items = items;
            IsExpanded = isExpanded;
        }
    }
}
