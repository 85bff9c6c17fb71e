/*
 * Lets a SketchUp tool host a set of child interaction tools, at most one of which is active at a
 * time and receives keyboard and mouse input. A press that hits a child makes it active, and that
 * child's Released event or a state change makes it inactive again. Drawing, bounds and completion
 * pass through this class to the children and to virtual hooks that subclasses override. Completed
 * operations are handed to the operation queue rather than run inline.
 */
using System;
using System.Windows.Forms;
using GlmSharp;

namespace LightEditing
{

    public abstract class CompositeTool : ToolBase2
    {

        private readonly ILogger _logger;
        private readonly ToolHost _host;
        private readonly IOperationQueue _operationQueue;
        /// <summary>
        /// The only child that receives input; null means none, and it changes only through
        /// SetActiveTool.
        /// </summary>
        private InteractionTool _activeTool;
        /// <summary>
        /// List order decides both hit-test priority on mouse down and drawing order, since the
        /// first child that is hit wins.
        /// </summary>
        private readonly System.Collections.Generic.List<InteractionTool> _childTools = new System.Collections.Generic.List<InteractionTool>();


        protected CompositeTool(ToolHost host, IOperationQueue operationQueue, ILogger logger)
        {

            _host = host;
            _operationQueue = operationQueue;
            _logger = logger;

        }


        /// <summary>
        /// Gets the tool's logger. This property must not be used from outside of a
        /// tool's own subclass.
        /// </summary>
        protected ILogger Logger
        {
            get
            {
                return _logger;
            }
        }
        /// <summary>
        /// Gets the SketchUp bindings set that is available to this tool. This property must not be
        /// used from outside of a tool's own subclass.
        /// </summary>
        protected ToolHost Sketchup
        {
            get
            {
                return _host;
            }
        }

        /// <summary>
        /// Replaces the whole list but leaves the active tool untouched, so a tool missing from the
        /// new list can stay active.
        /// </summary>
        protected void SetChildTools(params InteractionTool[] tools)
        {
            _childTools.Clear();
            _childTools.AddRange(tools);
        }


        /// <summary>
        /// The old tool is detached from both events before the switch, so its later Released or
        /// Pressed no longer reaches this class. OnActiveChanged fires on every call, even when
        /// passing null while nothing is active.
        /// </summary>
        protected void SetActiveTool(InteractionTool tool)
        {

            if (_activeTool != null)
            {
                Log.Debug(Logger, string.Format(StringTable.GetString2(5655), _activeTool));
                _activeTool.IsActive = false;

                _activeTool.Released -= new EventHandler(OnActiveToolReleased);
                _activeTool.Pressed -= new EventHandler(OnActiveToolPressed);
            }

            _activeTool = tool;

            if (_activeTool != null)
            {
                Log.Debug(Logger, string.Format(StringTable.GetString2(5684), _activeTool));
                _activeTool.IsActive = true;
                _activeTool.Released += new EventHandler(OnActiveToolReleased);
                _activeTool.Pressed += new EventHandler(OnActiveToolPressed);

                OnActiveChanged(true);
                return;

            }

            OnActiveChanged(false);

        }


        /// <summary>
        /// Clears the active tool only if the sender is still the active one, so a stale sender is
        /// ignored.
        /// </summary>
        private void OnActiveToolReleased(object sender, EventArgs e)
        {
            Log.Debug(Logger, string.Format(StringTable.GetString2(5709), _activeTool));
            if (sender == _activeTool)
            {
                SetActiveTool(null);
            }
        }


        private void OnActiveToolPressed(object sender, EventArgs e)
        {
            RefreshView();
        }


        /// <summary>
        /// Invalidates the SketchUp view. This method should be called whenever a change to the
        /// ghosted structure occurs that is not due to an input event. This method must not be
        /// called from outside of a tool's own subclass.
        /// </summary>
        protected void RefreshView()
        {
            Sketchup.Model.ActiveView.Invalidate();
            OnViewRefreshed();
        }


        /// <summary>
        /// OnActivate runs before the view is invalidated, so the redraw already reflects the
        /// subclass's setup.
        /// </summary>
        public void Activate()
        {
            Log.Debug(Logger, string.Format(StringTable.GetString2(5684), this));

            OnActivate();
            Sketchup.Model.ActiveView.Invalidate();
        }


        /// <summary>
        /// The canvas is invalidated before OnDeactivate, so the hook runs after the redraw has
        /// been requested.
        /// </summary>
        public void Deactivate(Canvas canvas)
        {
            Log.Debug(Logger, string.Format(StringTable.GetString2(5655), this));

            canvas.Invalidate();
            OnDeactivate(canvas);
        }


        /// <summary>
        /// Returns the current visual bounds of this ghosting tool.
        /// </summary>
        public System.Tuple<vec3, vec3> GetBounds()
        {
            // The active tool's state is added first, then the subclass's own bounds, which the
            // base GetOwnBounds returns as null.
            BoundsBuilder e = new BoundsBuilder();

            if (_activeTool != null)
            {
                e.Add(_activeTool.CreateState());
            }

            e.Add(GetOwnBounds());
            return e.Build();
        }


        /// <summary>
        /// Every child gets OnViewChanged before OnDraw, and children render only after it, so they
        /// paint over the subclass's drawing.
        /// </summary>
        public void Draw(Canvas canvas)
        {
            foreach (InteractionTool tool in _childTools)
            {
                tool.OnViewChanged(canvas);
            }

            OnDraw(canvas);

            foreach (InteractionTool tool in _childTools)
            {
                tool.Render(canvas);
            }

        }


        /// <summary>
        /// On Complete, the active tool is ended and cleared, and OnOperationComplete is queued
        /// instead of called. On any other change, an active tool is reset while this tool stays,
        /// and with no active tool the whole tool is popped from the model.
        /// </summary>
        public void HandleStateChange(ToolStateChange change, Canvas canvas)
        {
            Log.Debug(Logger, string.Format(StringTable.GetString2(5742), this, change));

            if (change == ToolStateChange.Complete)
            {
                if (_activeTool != null)
                {
                    EndActiveTool();
                    SetActiveTool(null);
                }
                _operationQueue.Enqueue(OnOperationComplete);
                canvas.Invalidate();
                return;
            }

            if (_activeTool != null)
            {
                Reset();
            }
            else
            {
                Sketchup.Model.PopTool();
            }

            canvas.Invalidate();

        }


        /// <summary>
        /// Key input reaches only the active tool; without one it is dropped.
        /// </summary>
        public void OnKeyDown(Keys key, int repeat, int flags, Canvas canvas)
        {
            InteractionTool tool = _activeTool;

            if (tool == null)
            {
                return;
            }

            tool.OnInput(new KeyPressInfo(canvas, key, repeat, flags));
        }


        public void OnKeyUp(Keys key, int repeat, int flags, Canvas canvas)
        {
            InteractionTool tool = _activeTool;

            if (tool == null)
            {
                return;
            }

            tool.OnInputEnd(new KeyPressInfo(canvas, key, repeat, flags));
        }


        /// <summary>
        /// With an active tool, the press goes to its OnPointerMove. Otherwise children are
        /// hit-tested in list order, and the first hit becomes active and gets OnPointerDown then
        /// OnPointerCancel in the same call. If nothing is hit, OnMouseDownDefault runs.
        /// </summary>
        public void OnMouseDown(int flags, int x, int y, Canvas canvas)
        {
            Log.Debug(Logger, string.Format(StringTable.GetString2(5775), x, y));
            PointerState pointer = new PointerState(canvas, x, y, flags);

            if (_activeTool != null)
            {
                _activeTool.OnPointerMove(pointer);
                return;
            }

            foreach (InteractionTool candidate in _childTools)
            {
                if (candidate.IsHit(pointer))
                {
                    SetActiveTool(candidate);
                    candidate.OnPointerDown(pointer);
                    candidate.OnPointerCancel(pointer);
                    return;
                }

            }

            OnMouseDownDefault(flags, x, y, canvas);
        }


        /// <summary>
        /// Moves are passed to the active tool's OnPointerUp, and with no active tool they are
        /// dropped.
        /// </summary>
        public void OnMouseMove(int flags, int x, int y, Canvas canvas)
        {
            Log.Debug(Logger, string.Format(StringTable.GetString2(5840), x, y));
            InteractionTool tool = _activeTool;

            if (tool == null)
            {
                return;
            }

            tool.OnPointerUp(new PointerState(canvas, x, y, flags));
        }


        /// <summary>
        /// Release is passed to the active tool's OnPointerCancel.
        /// </summary>
        public void OnMouseUp(int flags, int x, int y, Canvas canvas)
        {
            InteractionTool tool = _activeTool;

            if (tool == null)
            {
                return;
            }

            tool.OnPointerCancel(new PointerState(canvas, x, y, flags));
        }


        protected virtual void OnActivate()
        {
        }


        protected virtual void OnDeactivate(Canvas canvas)
        {
        }


        protected virtual BoundsBuilder GetOwnBounds()
        {
            return null;
        }


        protected virtual void OnDraw(Canvas canvas)
        {
        }


        /// <summary>
        /// EndActiveTool runs before clearing, so an override still sees the tool that is ending.
        /// </summary>
        protected virtual void Reset()
        {
            EndActiveTool();
            SetActiveTool(null);
        }


        protected virtual void OnActiveChanged(bool isActive)
        {
        }


        protected virtual void OnOperationComplete()
        {
        }


        /// <summary>
        /// Both callers invoke this while the active tool is still set.
        /// </summary>
        protected virtual void EndActiveTool()
        {
        }

        protected virtual void OnViewRefreshed()
        {
        }

        /// <summary>
        /// Runs only when no tool is active and no child was hit.
        /// </summary>
        protected virtual void OnMouseDownDefault(int flags, int x, int y, Canvas canvas)
        {
        }

    }

}
