using System;
using System.Linq;
using Eltador.Sketchup.Plugin.Tools.ToolActions;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Tools
{
    /// <summary>
    /// Tool for placing new custom objects.
    /// </summary>
    /// <seealso cref="ToolBase"/>
    public class PlaceCustomObjectTool : ToolBase
    {
        private readonly ISketchupCustomObjectToolConnector _customObjectToolConnector;
        private readonly ICustomObjectStrategyFactory _customObjectStrategyFactory;
        private readonly ISketchupFactory _sketchupFactory;
        private ICustomObjectStrategy _customObjectStrategy;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaceCustomObjectTool"/> class.
        /// </summary>
        /// <param name="sketchup">Provides unsafe access to the singleton that can be split into instances for testing.</param>
        /// <param name="logger">Central logger to write debug messages to.</param>
        /// <param name="customObjectToolConnector">Connector that handles sketchup specific aspects for editing the custom object.</param>
        /// <param name="customObjectStrategyFactory">Factory to handle different custom objects strategies.</param>
        /// <param name="sketchupFactory">Provider for sketchup entities.</param>
        public PlaceCustomObjectTool(ISketchup sketchup, ILogger logger, ISketchupCustomObjectToolConnector customObjectToolConnector, ICustomObjectStrategyFactory customObjectStrategyFactory, ISketchupFactory sketchupFactory) : base(sketchup, logger)
        {
            _customObjectToolConnector = customObjectToolConnector;
            _customObjectStrategyFactory = customObjectStrategyFactory;
            _sketchupFactory = sketchupFactory;
        }

        /// <summary>
        /// Starts the placement of the new custom object.
        /// </summary>
        /// <param name="data">Abstract custom object data.</param>
        public void Initialize(Cad.CustomObjects.CustomObject data)
        {
            // Assumes the factory returns a strategy; an external document would give null here
            // and fail below.
            _customObjectStrategy = _customObjectStrategyFactory.CreateStrategy(data);

            ToolAction[] actions = _customObjectStrategy.Model.GetActions(Sketchup, _sketchupFactory).ToArray();
            // Chains the placement steps so that finishing one action starts the next.
            for (int i = 1; i < actions.Length; i++)
            {
                ToolAction lastAction = actions[i - 1];
                ToolAction thisAction = actions[i];

                lastAction.Finished += (sender, args) => { SetActiveAction(thisAction); };
            }

            // Finishing the last step creates the object.
            actions.Last().Finished += OnFinished;

            InitializeAvailableActions(actions);

            SetActiveAction(actions[0]);
        }

        /// <inheritdoc/>
        protected override BoundingBox GetExtentsCore()
        {
            // Before the first step has set a position there is nothing to bound or draw.
            if (!_customObjectStrategy.Model.IsValid)
            {
                return BoundingBox.Empty;
            }

            return _customObjectStrategy.GetToolExtents();
        }

        /// <inheritdoc/>
        protected override void DrawCore(IView view)
        {
            if (_customObjectStrategy.Model.IsValid)
            {
                _customObjectStrategy.DrawTool(view);
            }
        }

        /// <inheritdoc/>
        protected override void CancelDuringActiveAction()
        {
            // Cancelling leaves the tool without creating anything, since creation happens only in
            // the finish handler.
            Sketchup.ActiveModel.PopTool();
        }

        private void OnFinished(object sender, EventArgs args)
        {
            IModel activeModel = Sketchup.ActiveModel;
            // The placement tool is popped before the instance is created and the edit tool is
            // entered for it.
            activeModel.PopTool();

            IComponentInstance componentInstance = _customObjectStrategy.CreateDefinitionAndInstance(activeModel);

            _customObjectToolConnector.EnterTool(componentInstance);
        }
    }
}
