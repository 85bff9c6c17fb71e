using Eltador.Cad.CustomObjects;
using Eltador.Sketchup.Plugin.Tools;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;
using System.Linq;

namespace Eltador.Sketchup.Plugin
{
  /// <summary>
  /// The other half of SketchupCustomObjects: which custom object is selected for editing, and the
  /// edit tool's connection back to the model and the renderer.
  /// </summary>
  public partial class SketchupCustomObjects
  {
    /// <summary>
    /// Opening or closing a group changes what the selection holds.
    /// </summary>
    public void OnActivePathChanged(IModel model)
    {
      UpdateSelection(model.Selection);
    }

    /// <summary>
    /// After a commit, undo or redo the selected object's data may be another one.
    /// </summary>
    private void Update()
    {
      UpdateSelection(_sketchup.ActiveModel.Selection);
    }

    /// <summary>
    /// Exactly one selected component instance whose definition holds custom object data becomes the
    /// edited instance; any other selection clears it. The UI hears of it through SelectedObjectChanged.
    /// </summary>
    private void UpdateSelection(ISelection selection)
    {
      var selected = selection.ToArray();
      var instance = selected.Length == 1 ? selected[0] as IComponentInstance : null;
      var data = instance is null ? null : _customObjectSerializer.Read(instance.Definition);
      _editedInstance = data is null ? null : instance;
      _ = SelectedObjectChanged.InvokeAndCatchAsync(this, new SelectedObjectChangedEventArgs
      {
        CustomObjectData = data,
        CanActivateEditTool = data != null && _currentEditTool == null && HasEditTool(data)
      }, _logger);
    }

    void ISketchupCustomObjectToolConnector.SetPreviewData(CustomObject data, dmat4 transformation)
    {
      SendToRenderer(_editedInstance, data, transformation);
    }

    /// <summary>
    /// A cancelled action leaves the instance as it was stored: the tool and the renderer get the stored
    /// data and position back.
    /// </summary>
    void ISketchupCustomObjectToolConnector.RestoreSelectedInstance()
    {
      var (instance, data) = GetVerifiedEditContext();
      _currentEditTool?.Initialize(instance, data);
      SendToRenderer(instance, data, instance.Transformation);
    }

    void ISketchupCustomObjectToolConnector.UpdateAfterToolDeactivation(EditCustomObjectTool tool)
    {
      if (tool == _currentEditTool)
      {
        _currentEditTool = null;
      }
      UpdateSelection(_sketchup.ActiveModel.Selection);
    }
  }
}
