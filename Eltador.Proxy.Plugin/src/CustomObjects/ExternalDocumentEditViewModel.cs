/*
 * Shows and replaces the file of a selected external document. Initialize records the object
 * through the base class and shows its absolute path. The load command asks for a file and assigns
 * a new ExternalDocument to EditedObject, which is saved unless a change is in progress.
 */
using System.Windows;
using System.Windows.Input;
using Eltador.Cad.CustomObjects;
using Eltador.Gui;
using Unity;

namespace Eltador.Proxy.Plugin.CustomObjects
{
    public class ExternalDocumentEditViewModel : CustomObjectEditViewModelBase<ExternalDocument>
    {
        private readonly ExternalDocumentSelector _externalDocumentSelector;
        private string _externalDocumentFullPath;

        public ExternalDocumentEditViewModel(ExternalDocumentSelector externalDocumentSelector)
        {
            _externalDocumentSelector = externalDocumentSelector;

            LoadExternalDocumentCommand = new RelayCommand(obj => LoadExternalDocument(), obj => true);
        }

        public string ExternalDocumentFullPath
        {
            get => _externalDocumentFullPath;
            set => SetProperty(ref _externalDocumentFullPath, value);
        }

        public ICommand LoadExternalDocumentCommand { get; }

        public override void Initialize(ExternalDocument customObject, bool canEnterEditTool)
        {
            base.Initialize(customObject, canEnterEditTool);
            var externalDocument = customObject;
            // Path.GetFullPath resolves a relative path against the current directory and throws
            // on a null, empty or invalid path.
            ExternalDocumentFullPath = System.IO.Path.GetFullPath(externalDocument.Filepath);
        }

        private void LoadExternalDocument()
        {
			bool result = _externalDocumentSelector.TrySelectExternalDocumentFile(out string filepath);
			// If the selector reports failure, EditedObject is left unchanged.
			if (result)
			{
				EditedObject = new ExternalDocument { Filepath = filepath };
			}
        }
    }
}
