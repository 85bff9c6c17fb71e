using System;
using System.IO;
using System.Windows.Input;

namespace LightEditing
{
  public class ProxyFileEditor : ViewModelBase
  {
    private readonly ProxyFileProvider proxyFileProvider;
    private readonly IEditableProxy editableProxy;
    private bool editingEnabled;
    private string proxyFileFullPath;

    public ProxyFileEditor(IEditableProxy editableProxy, ProxyFileProvider proxyFileProvider)
    {
      this.editableProxy = editableProxy;
      this.proxyFileProvider = proxyFileProvider;

      // Bindings
      this.LoadProxyFileCommand = new RelayCommand2(LoadProxyFileCommand_Execute, a => true);

      // Loading before subscribing sets the initial state once without waiting for a change event.
      LoadProxyFile(editableProxy.ProxyFile);
      // Listen to changes coming from other parts of the program
      editableProxy.PropertyChanged += EditableProxy_PropertyChanged;
    }

    public bool EditingEnabled { get { return editingEnabled; } set { SetPropertyValue(ref this.editingEnabled, value); } }
    public string ProxyFileFullPath { get { return proxyFileFullPath; } set { SetPropertyValue(ref this.proxyFileFullPath, value); } }
    public ICommand LoadProxyFileCommand { get; private set; }

    #region Events

    private void EditableProxy_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if(e.PropertyName == "ProxyFile")
      {
        LoadProxyFile(editableProxy.ProxyFile);
      }
    }

    #endregion Events

    #region Commands

    private void LoadProxyFileCommand_Execute(object obj)
    {
      SelectProxyFile();
    }

    #endregion Commands

    private void SelectProxyFile()
    {
      var fileName = proxyFileProvider.GetProxyFilePath();
      // A cancelled or empty pick leaves the current file unchanged.
      if(!String.IsNullOrEmpty(fileName))
      {
        // The path is not stored here; SetProxyFile is expected to raise PropertyChanged for
        // "ProxyFile", which reloads it through the handler.
        editableProxy.SetProxyFile(fileName);
      }
    }

    /// <summary>
    /// Enables editing and takes over the full path of the given proxy file.
    /// </summary>
    /// <param name="fileNameWithPath">The path and name of the proxy file, or null if there is none.</param>
    private void LoadProxyFile(string fileNameWithPath)
    {
      // A null path only turns editing off and keeps the previous ProxyFileFullPath, so the path
      // may still show the last file.
      if(fileNameWithPath == null)
      {
        this.EditingEnabled = false;
        return;
      }
      this.EditingEnabled = true;
      // GetFullPath resolves a relative path against the current directory and throws on an empty
      // or malformed path, so an empty string reaching here fails instead of disabling editing.
      this.ProxyFileFullPath = Path.GetFullPath(fileNameWithPath);
    }
  }
}
