using Eltador.Cad.CustomObjects;
using Eltador.Sketchup.Plugin.CustomObjects;
using Eltador.Sketchup.Plugin.Tools.ToolActions;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System.Collections.Generic;


namespace Eltador.Sketchup.Plugin.Tools;

/// <summary>
/// Removes differences between specific instances of custom objects as much as possible. 
/// Performs specific actions through <see cref="ToolBaseModel"/> and tracks changes to internal data.
/// Creates instances and definitions of the right type eltador_custom_object_id.
/// It is currently not supporting the creation of instances and 
/// definitions without data to which eltador_custom_object_id is set.
/// </summary>
public interface ICustomObjectStrategy
{
    /// <summary>
    /// This Method should get/track/save the Data property from/to the underlying strategy upon
    /// selecting the Object.
    /// </summary>
    /// <returns>
    /// Will later return any edit tools the strategy may need by Sketchup, only the cube strategy uses
    /// this currently (ArbitraryObjectRotationTool, ArbitraryMoveTool, ArbitrarySetCenterTool,
    /// ArbitraryPushPullHeightTool)
    /// </returns>
    IEnumerable<ToolAction> CreateAdditionalEditTools(ISketchup sketchup, ISketchupFactory sketchupFactory);

    /// <summary>
    /// Method to get the CustomObject Data
    /// </summary>
    CustomObject Data { get; }

    /// <summary>
    /// Method to get the ToolBaseModel
    /// </summary>
    ToolBaseModel Model { get; }

    /// <summary>
    /// Creates the proxy geometry for the strategy in Sketchup world coordinates.
    /// <see cref="CombinedVertexIndexBuffer.Canonicalize"/> should be used before this method is used.
    /// </summary>
    CombinedVertexIndexBuffer CreateProxyGeometry();
    /// <summary>
    /// Creates the proxy geometry extents for the strategy in Plugin world coordinates. Is used to move camera target
    /// </summary>
    BoundingBox GetProxyExtents();
    /// <summary>
    /// Creates the tool geometry extents for the strategy in Sketchup world coordinates. Should usually be used instead of <see cref="GetProxyExtents"/>
    /// </summary>
    BoundingBox GetToolExtents();

    /// <summary>
    /// Method is called from a know <see cref="ICustomObjectStrategy"/> through <see cref="EditCustomObjectTool"/> to draw in the drawTool Event.
    /// <para/>
    /// Casting this object to the correct type <see cref="ICustomObjectStrategy"/> then makes all the methods and Properties available to a caller.
    /// <para/>
    /// See <see cref="CustomObject"/> for current custom objects classes.
    /// </summary>
    void DrawTool(IView view);
    /// <summary>
    /// Creates a new instance and a new definition for a new custom object. 
    /// </summary>
    IComponentInstance CreateDefinitionAndInstance(IModel model);
}
