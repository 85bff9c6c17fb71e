using System;
using System.Linq;
using Eltador.Sketchup.Plugin.Tools.ToolActions;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Tools
{
    /// <summary>
    /// Tool for modifying existing custom objects.
    /// </summary>
    /// <seealso cref="ToolBase"/>
    public class EditCustomObjectTool : ToolBase
    {
        private readonly ISketchupCustomObjectToolConnector _customObjectToolConnector;
        private readonly ICustomObjectStrategyFactory _customObjectStrategyFactory;
        private readonly CustomObjectSerializer _customObjectSerializer;
        private readonly ISketchupFactory _sketchupFactory;
        private ICustomObjectStrategy _customObjectStrategy;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditCustomObjectTool"/> class.
        /// </summary>
        /// <param name="sketchup">Provides unsafe access to the singleton that can be split into instances for testing.</param>
        /// <param name="logger">Central logger to write debug messages to.</param>
        /// <param name="customObjectToolConnector">Connector that handles sketchup specific aspects for editing the custom object.</param>
        /// <param name="customObjectStrategyFactory">Factory to handle different custom objects strategies.</param>
        /// <param name="customObjectSerializer">Serializer for the custom objects.</param>
        /// <param name="sketchupFactory">Provider for sketchup entities.</param>
        public EditCustomObjectTool(
            ISketchup sketchup,
            ILogger logger,
            ISketchupCustomObjectToolConnector customObjectToolConnector,
            ICustomObjectStrategyFactory customObjectStrategyFactory,
            CustomObjectSerializer customObjectSerializer,
            ISketchupFactory sketchupFactory)
            : base(sketchup, logger)
        {
            _customObjectToolConnector = customObjectToolConnector;
            _customObjectStrategyFactory = customObjectStrategyFactory;
            _customObjectSerializer = customObjectSerializer;
            _sketchupFactory = sketchupFactory;
        }

        /// <summary>
        /// Initializes the tool.
        /// </summary>
        /// <param name="instance">Instance to modify.</param>
        /// <param name="data">Abstract custom object data.</param>
        public void Initialize(IComponentInstance instance, Cad.CustomObjects.CustomObject data)
        {
            // Null data and external documents both leave the tool without a strategy.
            _customObjectStrategy = data is null ? null : _customObjectStrategyFactory.CreateStrategy(data);

            if (_customObjectStrategy is null)
            {
                // Without a strategy the tool gets no actions, and drawing and extents fall back
                // through the null checks.
                InitializeAvailableActions(Array.Empty<ToolAction>());
                return;
            }

            // The model must be seeded from the instance before its actions are built, since they
            // read the current transformation.
            _customObjectStrategy.Model.InitializeFromTransformation(instance.Model, instance.Transformation);

            ToolAction[] actions = _customObjectStrategy.Model.GetActions(Sketchup, _sketchupFactory).ToArray();
            ToolAction[] additionalTools = _customObjectStrategy.CreateAdditionalEditTools(Sketchup, _sketchupFactory).ToArray();

            ToolAction[] combinedActions = actions.Concat(additionalTools).ToArray();
            InitializeAvailableActions(combinedActions);

            foreach (ToolAction action in combinedActions)
            {
                // Every finished action, including the resize and rotation handles, writes the
                // data and transformation back to the instance.
                action.Finished += (sender, args) =>
                {
                    _customObjectToolConnector.SaveData(_customObjectStrategy.Data, _customObjectStrategy.Model.GetCurrentTransformation());
                };
            }
        }

        /// <inheritdoc/>
        protected override void DeactivateCore(IView view)
        {
            _customObjectToolConnector.UpdateAfterToolDeactivation(this);
        }

        /// <inheritdoc/>
        protected override BoundingBox GetExtentsCore()
        {
            // Returns null when no strategy is set, for example after picking an external
            // document.
            return _customObjectStrategy?.GetToolExtents();
        }

        /// <inheritdoc/>
        protected override void DrawCore(IView view)
        {
            _customObjectStrategy?.DrawTool(view);
        }

        /// <inheritdoc/>
        protected override void CancelDuringActiveAction()
        {
            // The instance is restored before the active action is cleared so the cancelled
            // preview is undone.
            RestoreSnapshot();
            SetActiveAction(null);
        }

        /// <inheritdoc/>
        protected override void RestoreSnapshot()
        {
            _customObjectToolConnector.RestoreSelectedInstance();
        }

        /// <inheritdoc/>
        protected override void SendModelChanges()
        {
            // Called while an action is running; there is no null check, so this assumes a
            // strategy is set.
            _customObjectToolConnector.SetPreviewData(_customObjectStrategy.Data, _customObjectStrategy.Model.GetCurrentTransformation());
        }

        /// <inheritdoc/>
        protected override void OnLeftButtonDownFallback(int flags, int x, int y, IView view)
        {
            IComponentInstance pickedInstance = view.PickInstance(x, y);
            // Only instances whose definition reads back as custom object data restart the tool;
            // clicks elsewhere are ignored.
            if (!(pickedInstance is null) && _customObjectSerializer.Read(pickedInstance.Definition) is Cad.CustomObjects.CustomObject data)
            {
                view.Invalidate();
                pickedInstance.Model.Selection.Set(pickedInstance);

                // Re-initializing replaces the strategy and action list with those of the newly
                // picked instance.
                Initialize(pickedInstance, data);
            }
        }
    }
}
