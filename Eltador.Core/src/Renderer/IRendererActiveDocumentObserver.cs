/*
 * Change-notifying source document plus a nullable accessibility flag, where null is a third state
 * beside true and false.
 */
using System.ComponentModel;

using Eltador.Cad.Documents;

namespace Eltador.Renderer
{
    public interface IRendererActiveDocumentObserver
        : INotifyPropertyChanged
    {
        ICadDocument Source { get; }

        bool? IsSourceAccessible { get; }
    }
}
