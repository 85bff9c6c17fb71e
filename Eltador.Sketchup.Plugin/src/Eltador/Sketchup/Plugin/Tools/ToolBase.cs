/*
 * Base for interactive tools. It forwards the tool callbacks (activation, drawing, keys, mouse,
 * cancel) to a list of tool actions, of which at most one is active at a time, and offers virtual
 * hooks for subclasses. A left click with no active action activates the first applicable action
 * in list order, and otherwise calls a fallback hook. While an action is active it receives the
 * key and mouse events. Its Finished event clears it, and its DataChanged event invalidates the
 * view and calls SendModelChanges.
 */
namespace Eltador.Sketchup.Plugin.Tools
{
    #region

    using System;
    using System.Collections.Generic;

    using GlmSharp;

    using Eltador.Sketchup.Plugin.Tools.ToolActions;
    using Eltador.Sketchup.SketchupApi.Sketchup;

    #endregion

    public abstract class ToolBase : ITool
    {
        #region Overrides

        /// <summary>
        /// Called for a non-undo cancel while an action is active; with no active action the tool
        /// is popped from the model's tool stack instead.
        /// </summary>
        protected abstract void CancelDuringActiveAction();

        #endregion

        #region Properties

        protected ILogger Logger { get; }

        protected ISketchup Sketchup { get; }

        #endregion

        #region Fields

        /// <summary>
        /// List order is the priority for hit testing on a click; every action in the list is
        /// drawn, active or not.
        /// </summary>
        private readonly List<ToolAction> _actions = new List<ToolAction>();

        /// <summary>
        /// Event handlers are attached to this action only while it is the active one.
        /// </summary>
        private ToolAction _activeAction;

        #endregion

        #region Construction

        protected ToolBase(ISketchup sketchup, ILogger logger)
        {
            Sketchup = sketchup;
            Logger = logger;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The current action is deactivated first, so its handlers are detached before the list is
        /// replaced.
        /// </summary>
        protected void InitializeAvailableActions(params ToolAction[] actions)
        {
            SetActiveAction(null);
            _actions.Clear();
            _actions.AddRange(actions);
        }

        /// <summary>
        /// Detaches the old action's handlers before attaching the new one's, so at most one action
        /// ever reports to this tool; passing null only deactivates.
        /// </summary>
        protected void SetActiveAction(ToolAction action)
        {
            if (_activeAction != null)
            {
                Logger.LogDebug(string.Format("Deactivate {0}", _activeAction));
                _activeAction.IsActive = false;
                _activeAction.Finished -= OnActiveActionFinished;
                _activeAction.DataChanged -= OnDataChanged;
            }

            _activeAction = action;
            if (_activeAction != null)
            {
                Logger.LogDebug(string.Format("Activate {0}", _activeAction));
                _activeAction.IsActive = true;
                _activeAction.Finished += OnActiveActionFinished;
                _activeAction.DataChanged += OnDataChanged;
            }
        }

        private void OnActiveActionFinished(object sender, EventArgs args)
        {
            Logger.LogDebug(string.Format("{0} has finished", _activeAction));
            // A Finished event from an action that is no longer active does not clear the one that
            // is.
            if (sender == _activeAction)
            {
                SetActiveAction(null);
            }
        }

        private void OnDataChanged(object sender, EventArgs args)
        {
            ModelHasChanged();
        }

        #endregion

        /// <summary>
        /// Redraws the view, then lets the subclass push the changed data.
        /// </summary>
        protected void ModelHasChanged()
        {
            Sketchup.ActiveModel.ActiveView.Invalidate();
            SendModelChanges();
        }

        #region ITool

        public void Activate()
        {
            Logger.LogDebug(string.Format("Activate {0}", this));
            ActivateCore();
            Sketchup.ActiveModel.ActiveView.Invalidate();
        }

        public void Deactivate(IView view)
        {
            Logger.LogDebug(string.Format("Deactivate {0}", this));
            view.Invalidate();
            DeactivateCore(view);
        }

        public void Suspend(IView view)
        {
            Logger.LogDebug(string.Format("Suspend {0}", this));
        }

        public void Resume(IView view)
        {
            Logger.LogDebug(string.Format("Resume {0}", this));
            view.Invalidate();
        }

        public Tuple<dvec3, dvec3> GetExtents()
        {
            // Adds the active action's extents to the subclass's GetExtentsCore box before
            // converting the result to a tuple.
            return (_activeAction?.GetExtents() + GetExtentsCore())?.ToTuple();
        }

        public void Draw(IView view)
        {
            // Drawing runs in three passes: every action's under-geometry layer, then the subclass
            // geometry, then every action's top layer.
            foreach (ToolAction toolAction in _actions)
            {
                toolAction.DrawBeforeGeometry(view);
            }

            DrawCore(view);

            foreach (ToolAction toolAction in _actions)
            {
                toolAction.Draw(view);
            }
        }

        public void OnCancel(CancelReason reason, IView view)
        {
            Logger.LogDebug(string.Format("Cancel {0} ({1})", this, reason));

            // On undo the active action's changes are reverted through RestoreSnapshot and the
            // action is dropped, but the tool stays selected.
            if (reason == CancelReason.Undo)
            {
                if (_activeAction != null)
                {
                    RestoreSnapshot();
                    SetActiveAction(null);
                }

                view.Invalidate();
                return;
            }

            if (_activeAction != null)
            {
                CancelDuringActiveAction();
            }
            else
            {
                Sketchup.ActiveModel.PopTool();
            }

            view.Invalidate();
        }

        public void OnKeyDown(Keys key, int repeat, int flags, IView view)
        {
            var viewKeyInteraction = new ViewKeyInteraction
            {
                View = view,
                Key = key,
                Repeat = repeat,
                Flags = flags
            };
            _activeAction?.OnKeyDown(viewKeyInteraction);
        }

        public void OnKeyUp(Keys key, int repeat, int flags, IView view)
        {
            var viewKeyInteraction = new ViewKeyInteraction
            {
                View = view,
                Key = key,
                Repeat = repeat,
                Flags = flags
            };
            _activeAction?.OnKeyUp(viewKeyInteraction);
        }

        public void OnLeftButtonDown(int flags, int x, int y, IView view)
        {
            Logger.LogDebug($"LButton DOWN at x={x,4}, y={y,4}");

            var viewMouseInteraction = new ViewMouseInteraction
            {
                View = view,
                X = x,
                Y = y,
                Flags = flags
            };

            if (_activeAction != null)
            {
                _activeAction.OnLeftButtonDown(viewMouseInteraction);
            }
            else
            {
                // The first action in list order that accepts the click wins, and the search stops
                // there.
                foreach (ToolAction toolAction in _actions)
                {
                    if (toolAction.IsActionApplicable(viewMouseInteraction))
                    {
                        // Activating before Reset means DataChanged raised during Reset or the
                        // first move already reaches ModelHasChanged.
                        SetActiveAction(toolAction);

                        //Initialize data before continuing mouse interaction
                        toolAction.Reset(viewMouseInteraction);
                        toolAction.OnMouseMove(viewMouseInteraction);
                        return;
                    }
                }
                // Only reached when no action accepts the click.
                OnLeftButtonDownFallback(flags, x, y, view);
            }
        }

        public void OnLeftButtonUp(int flags, int x, int y, IView view)
        {
            Logger.LogDebug($"LButton UP   at x={x,4}, y={y,4}");

            var viewMouseInteraction = new ViewMouseInteraction
            {
                View = view,
                X = x,
                Y = y,
                Flags = flags
            };

            // A release with no active action is ignored.
            _activeAction?.OnLeftButtonUp(viewMouseInteraction);
        }

        public void OnMouseMove(int flags, int x, int y, IView view)
        {
            var viewMouseInteraction = new ViewMouseInteraction
            {
                View = view,
                X = x,
                Y = y,
                Flags = flags
            };

            // Moves are ignored unless an action is active.
            _activeAction?.OnMouseMove(viewMouseInteraction);
        }
        
        protected virtual void ActivateCore()
        { }

        protected virtual void DeactivateCore(IView view)
        { }

        protected virtual BoundingBox GetExtentsCore()
        {
            // With no override, the tool adds no extents of its own.
            return BoundingBox.Empty;
        }

        protected virtual void DrawCore(IView view)
        { }
        #endregion
        
        /// <summary>
        /// Occurs when a user cancels the tool's operation with undo
        /// </summary>
        protected virtual void RestoreSnapshot()
        {  
        }

        /// <summary>
        /// Hook called after each data change of the active action and on every ModelHasChanged
        /// call.
        /// </summary>
        protected virtual void SendModelChanges()
        { }

        protected virtual void OnLeftButtonDownFallback(int flags, int x, int y, IView view)
        { }
    }
}
