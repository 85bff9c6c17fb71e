/*
 * Exposes the CAD application's active document as a bindable Source, following
 * ActiveDocumentChanged for the object's lifetime. It also derives an accessibility flag that is
 * raised together with Source changes.
 */
using JetBrains.Annotations;
using Eltador.Cad.Documents;
using System.ComponentModel;

namespace Eltador.Renderer
{
    public class RendererActiveDocumentObserver : ObservableObject, IRendererActiveDocumentObserver, INotifyPropertyChanged
    {
        #region Fields
        private ICadDocument _source;
        #endregion
        #region Properties
        public ICadDocument Source
        {
            get => _source;
            private set
            {
                // IsSourceAccessible is computed from Source, so its change must be raised by hand
                // here. It is raised only when Source actually changes.
                if (SetProperty(ref _source, value))
                    RaisePropertyChanged(nameof(IsSourceAccessible));
            }
        }

        /// <summary>
        /// This is null when there is no active document and true otherwise; it is never false.
        /// </summary>
        [CanBeNull]
        public bool? IsSourceAccessible => Source == null ? null : true;
        #endregion
        #region Constructors
        public RendererActiveDocumentObserver(ICadDocuments documents)
        {
            // The current document is read before subscribing so that Source is set even if no
            // change event ever fires.
            Source = documents.ActiveDocument;
            documents.ActiveDocumentChanged += (_, args) => Source = args.ActiveDocument;
        }
        #endregion
    }
}
