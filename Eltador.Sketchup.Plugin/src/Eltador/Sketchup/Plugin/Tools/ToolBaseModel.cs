/*
 * Abstract contract for the data behind a tool: a validity flag, a transformation derived from the
 * data, initialization from an existing transformation in a model, and the actions that edit the
 * data.
 */
namespace Eltador.Sketchup.Plugin.Tools
{
    #region

    using System.Collections.Generic;

    using GlmSharp;

    using Eltador.Sketchup.Plugin.Tools.ToolActions;
    using Eltador.Sketchup.SketchupApi.Sketchup;

    #endregion

    public abstract class ToolBaseModel
    {
        public abstract bool IsValid { get; }

        public abstract dmat4 GetCurrentTransformation();

        public abstract void InitializeFromTransformation(IModel model, dmat4 transformation);

        public abstract IEnumerable<ToolAction> GetActions(ISketchup sketchup, ISketchupFactory sketchupFactory);
    }
}
