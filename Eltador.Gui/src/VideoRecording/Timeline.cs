using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Eltador.Localization;
using Eltador.VideoRecording;

namespace Eltador.Gui.VideoRecording
{
    /// <summary>
    /// The TimelineControl shows the timeline and all video path keyframes.
    /// </summary>
    public class Timeline : FrameworkElement
    {
        #region Commands

        /// <summary>
        /// This RoutedCommand is invoked internally by the control to insert
        /// a video path keyframe into a Timeline.
        /// </summary>
        public static readonly RoutedCommand InsertKeyframeCommand = new RoutedCommand("InsertKeyframe", typeof(Timeline));

        #endregion

        #region Properties

        /// <summary>
        /// Contains all keyframes of a video path.
        /// </summary>
        public static readonly DependencyProperty KeyframesProperty = DependencyProperty.Register(nameof(Keyframes), typeof(IList <VideoPathKeyframe>), typeof(Timeline), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnKeyframesChanged));

        /// <summary>
        /// Contains the currently selected keyframe.
        /// </summary>
        public static readonly DependencyProperty SelectedKeyframeProperty = DependencyProperty.Register(nameof(SelectedKeyframe), typeof(VideoPathKeyframe), typeof(Timeline), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceSelectedKeyframe));

        /// <summary>
        /// Controls the appearance of a keyframe on the timeline.
        /// </summary>
        public static readonly DependencyProperty KeyframeGeometryProperty = DependencyProperty.Register(nameof(KeyframeGeometry), typeof(Geometry), typeof(Timeline), new FrameworkPropertyMetadata(Geometry.Parse("m 0,0 11,11 -11,11 -11,-11 z"), FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Controls the appearance that should be used to draw keyframes, while they are rendered at the first or last position of the timeline.
        /// </summary>
        public static readonly DependencyProperty KeyframeCapGeometryProperty = DependencyProperty.Register(nameof(KeyframeCapGeometry), typeof(Geometry), typeof(Timeline), new FrameworkPropertyMetadata(Geometry.Parse("m 0,0 11,11 -11,11 z"), FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Controls the appearance that should be used to indicate that a keyframe can be inserted.
        /// </summary>
        public static readonly DependencyProperty InsertKeyframeGeometryProperty = DependencyProperty.Register(nameof(InsertKeyframeGeometry), typeof(Geometry), typeof(Timeline), new FrameworkPropertyMetadata(Geometry.Parse("M0,8 H16 M8,0 V16"), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Identifies the <see cref="Control.Background"/> dependency property.
        /// </summary>
        public new static readonly DependencyProperty BackgroundProperty = Control.BackgroundProperty.AddOwner(typeof(Timeline), new FrameworkPropertyMetadata(Brushes.Transparent));

        /// <summary>
        /// Specifies the fill used to render the exact Timeline position keyframes.
        /// </summary>
        public static readonly DependencyProperty KeyframeFillProperty = DependencyProperty.Register(nameof(KeyframeFill), typeof(Brush), typeof(Timeline), new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Specifies the stroke used to render the exact Timeline position keyframes.
        /// </summary>
        public static readonly DependencyProperty KeyframeStrokeProperty = DependencyProperty.Register(nameof(KeyframeStroke), typeof(Pen), typeof(Timeline), new FrameworkPropertyMetadata(new Pen(Brushes.Black, 1) { MiterLimit = 1 }, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Specifies the fill used to render the keyframe that is currently touching the mouse cursor.
        /// </summary>
        public static readonly DependencyProperty KeyframeHoverFillProperty = DependencyProperty.Register(nameof(KeyframeHoverFill), typeof(Brush), typeof(Timeline), new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Specifies the stroke used to render the keyframe that is currently touching the mouse cursor.
        /// </summary>
        public static readonly DependencyProperty KeyframeHoverStrokeProperty = DependencyProperty.Register(nameof(KeyframeHoverStroke), typeof(Pen), typeof(Timeline), new FrameworkPropertyMetadata(new Pen(Brushes.Gray, 1) { MiterLimit = 1 }, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Specifies the fill used to render the selected Keyframe.
        /// </summary>
        public static readonly DependencyProperty KeyframeSelectedFillProperty = DependencyProperty.Register(nameof(KeyframeSelectedFill), typeof(Brush), typeof(Timeline), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Specifies the stroke used to render the selected Keyframe.
        /// </summary>
        public static readonly DependencyProperty KeyframeSelectedStrokeProperty = DependencyProperty.Register(nameof(KeyframeSelectedStroke), typeof(Pen), typeof(Timeline), new FrameworkPropertyMetadata(new Pen(Brushes.White, 1) { MiterLimit = 1 }, FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        static Timeline()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata(typeof(Timeline)));
            // Clipping is on by default so scaled keyframe markers do not draw outside the
            // control.
            UIElement.ClipToBoundsProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata(true));
            UseLayoutRoundingProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata(true));
        }

        private static void OnKeyframesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (Timeline)d;

            // Disconnect old events. If any.
            if (e.OldValue is INotifyCollectionChanged oldNotifyCollectionChanged)
                CollectionChangedEventManager.RemoveHandler(oldNotifyCollectionChanged, control.OnKeyframesCollectionChanged);

            // Listen to the INotifyCollectionChanged events. In case an observable collection has been assigned. Otherwise this method has no effect.
            if (e.NewValue is INotifyCollectionChanged newNotifyCollectionChanged)
                CollectionChangedEventManager.AddHandler(newNotifyCollectionChanged, control.OnKeyframesCollectionChanged);

            control.OnKeyframesChanged();
        }

        private void OnKeyframesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnKeyframesChanged();
            // A swapped Keyframes property already redraws through AffectsRender, but in-place
            // collection changes do not, so they redraw here.
            InvalidateVisual();
        }

        private void OnKeyframesChanged()
        {
            UpdatePathIsSingularity();
            UpdateHoverKeyframes();
            // Re-coercion drops the selection when the selected keyframe is no longer in the new
            // or changed list.
            CoerceValue(SelectedKeyframeProperty);
        }

        private void UpdatePathIsSingularity()
        {
            // A path whose last keyframe has timestamp 0 has no time length; keyframes are then
            // spaced by Index so they do not all stack at x = 0 and the width is not divided by
            // zero.
            _pathIsSingularity = Keyframes?.LastOrDefault()?.EffectiveTimestamp.Ticks == 0;
        }

        public VideoPathKeyframe SelectedKeyframe
        {
            get => (VideoPathKeyframe)GetValue(SelectedKeyframeProperty);
            set => SetValue(SelectedKeyframeProperty, value);
        }

        public IList<VideoPathKeyframe> Keyframes
        {
            get => (IList<VideoPathKeyframe>)GetValue(KeyframesProperty);
            set => SetValue(KeyframesProperty, value);
        }

        private static object CoerceSelectedKeyframe(DependencyObject d, object baseValue)
        {
            bool keyframeIsInList = ((Timeline)d).Keyframes?.Contains((VideoPathKeyframe)baseValue) ?? false;
            return keyframeIsInList ? baseValue : null;
        }

        public Geometry KeyframeGeometry
        {
            get => (Geometry)GetValue(KeyframeGeometryProperty);
            set => SetValue(KeyframeGeometryProperty, value);
        }

        public Geometry KeyframeCapGeometry
        {
            get => (Geometry)GetValue(KeyframeCapGeometryProperty);
            set => SetValue(KeyframeCapGeometryProperty, value);
        }

        public Geometry InsertKeyframeGeometry
        {
            get => (Geometry)GetValue(InsertKeyframeGeometryProperty);
            set => SetValue(InsertKeyframeGeometryProperty, value);
        }

        /// <summary>
        /// Gets or sets a brush that describes the background of a Control. This is a dependency property.
        /// </summary>
        public new Brush Background
        {
            get => (Brush)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        /// <summary>
        /// Gets or sets the fill of the keyframes. This is a dependency property.
        /// </summary>
        public Brush KeyframeFill
        {
            get => (Brush)GetValue(KeyframeFillProperty);
            set => SetValue(KeyframeFillProperty, value);
        }

        /// <summary>
        /// Gets or sets the stroke of the keyframes. This is a dependency property.
        /// </summary>
        public Pen KeyframeStroke
        {
            get => (Pen)GetValue(KeyframeStrokeProperty);
            set => SetValue(KeyframeStrokeProperty, value);
        }

        /// <summary>
        /// Gets or sets the fill of the currently hovered keyframe. This is a dependency property.
        /// </summary>
        public Brush KeyframeHoverFill
        {
            get => (Brush)GetValue(KeyframeHoverFillProperty);
            set => SetValue(KeyframeHoverFillProperty, value);
        }

        /// <summary>
        /// Gets or sets the stroke of the currently hovered keyframe. This is a dependency property.
        /// </summary>
        public Pen KeyframeHoverStroke
        {
            get => (Pen)GetValue(KeyframeHoverStrokeProperty);
            set => SetValue(KeyframeHoverStrokeProperty, value);
        }

        /// <summary>
        /// Gets or sets the fill of the currently selected keyframe. This is a dependency property.
        /// </summary>
        public Brush KeyframeSelectedFill
        {
            get => (Brush)GetValue(KeyframeSelectedFillProperty);
            set => SetValue(KeyframeSelectedFillProperty, value);
        }

        /// <summary>
        /// Gets or sets the stroke of the currently selected keyframe. This is a dependency property.
        /// </summary>
        public Pen KeyframeSelectedStroke
        {
            get => (Pen)GetValue(KeyframeSelectedStrokeProperty);
            set => SetValue(KeyframeSelectedStrokeProperty, value);
        }

        /// <summary>
        /// Returns the number of pixels per millisecond on the current timeline.
        /// </summary>
        private double PixelsPerMillisecond
        {
            get
            {
                if (Keyframes == null)
                    return 0.0;

                // In the singular case one pixel step per index. Example: 5 keyframes across 400
                // px give 100 px per index step.
                if (_pathIsSingularity)
                    return ActualWidth / Math.Max(1, Keyframes.Count - 1);

                var lastKeyframe = Keyframes.LastOrDefault();

                if (lastKeyframe == null || ActualWidth.Equals(0.0))
                    return 0.0;

                // GetMilliseconds of the last keyframe is treated as the full length, so the
                // timeline assumes the list is ordered by timestamp with the last keyframe ending
                // the path.
                return ActualWidth / GetMilliseconds(lastKeyframe);
            }
        }

        /// <summary>
        /// Invoked to determine if a keyframe should be hidden or not.
        /// </summary>
        public event EventHandler<KeyframeFilterEventArgs> KeyframeFilter
        {
            add
            {
                _keyframeFilter += value;
                InvalidateVisual();
            }
            remove
            {
                _keyframeFilter -= value;
                InvalidateVisual();
            }
        }

        private VideoPathKeyframe _hoveredKeyframe;
        private VideoPathKeyframe _insertKeyframeTarget;
        private EventHandler<KeyframeFilterEventArgs> _keyframeFilter;
        private bool _pathIsSingularity;
        private ToolTip _keyframeOverlapTooltip;
        private System.Windows.Threading.DispatcherTimer _keyframeOverlapTooltipTimer;
        
        /// <inheritdoc />
        protected override Size MeasureOverride(Size availableSize)
        {
            // Width is twice the geometry width because the end cap is mirrored to the left of its
            // offset; the height is shrunk to fit but never grown.
            var arrowSize = KeyframeGeometry.GetRenderBounds(KeyframeStroke).Size;
            var scale = System.Math.Min(1, availableSize.Height / arrowSize.Height);

            return new Size(
                arrowSize.Width * 2 * scale, // 2 w, because the keyframes are mirrored for rendering :P
                arrowSize.Height * scale);
        }
        
        /// <inheritdoc />
        protected override void OnRender(DrawingContext drawingContext)
        {
            var rect = new Rect(0, 0, ActualWidth, ActualHeight);
            var clipGeometry = new RectangleGeometry(rect);

            drawingContext.DrawRectangle(Background, null, rect);

            // DesiredSize starts empty until the first measure pass; with no keyframes there is
            // nothing to place, so only the background is drawn.
            if (DesiredSize == Size.Empty || Keyframes == null || Keyframes.Count == 0)
                return;

            // render insert keyframe indicator
            var lastIndex = Keyframes.Last().Index; // not .Count-1 because those indexes don't have to be continuous
            double timelineScale = PixelsPerMillisecond;
            if (_insertKeyframeTarget != null && InsertKeyframeCommand.CanExecute(_insertKeyframeTarget.Index, this))
            {
                double keyframeOffset = GetMilliseconds(_insertKeyframeTarget) * timelineScale;
                // The segment ends at the next keyframe by index, clamped to the last index so the
                // last keyframe measures against itself and gets width 0, which the check below
                // skips. Keyframes is indexed by keyframe Index here, so this assumes Index
                // matches list position for the insert target.
                double width = GetMilliseconds(Keyframes[Math.Min(_insertKeyframeTarget.Index + 1, lastIndex)]) * timelineScale - keyframeOffset;
                if (width > 0)
                {
                    var insertKeyframeRect = new Rect(keyframeOffset, 0, width, ActualHeight);
                    drawingContext.DrawRectangle(KeyframeSelectedStroke.Brush, null, insertKeyframeRect);

                    if (InsertKeyframeGeometry != null && InsertKeyframeGeometry.Bounds != Rect.Empty)
                    {
                        var geometryPen = new Pen(KeyframeSelectedFill, 2);
                        var geometryBounds = InsertKeyframeGeometry.GetRenderBounds(geometryPen);

                        double center = keyframeOffset + width / 2;
                        drawingContext.PushTransform(new TranslateTransform(
                            Math.Round(center - geometryBounds.Width / 2),
                            Math.Round((ActualHeight / 2) - geometryBounds.Height / 2)));
                        drawingContext.DrawGeometry(null, geometryPen, InsertKeyframeGeometry);
                        drawingContext.Pop();
                    }
                }
            }

            // Group keys are whole pixel offsets, so keyframes within half a pixel of each other
            // share one marker. Example: at 0.1 px/ms, keyframes at 1000 ms and 1004 ms both round
            // to offset 100.
            foreach (var keyframeGroup in GetVisibleKeyframes()
                .OrderBy(kf =>
                {
                    // sort so that all special keyframes ordered by index are at the end when rendered.
                    // rendering order is: by offset, end (or start/end) keyframes, selected, hovered.
                    if (kf == _hoveredKeyframe) return lastIndex + 3;
                    if (kf == SelectedKeyframe)
                        return lastIndex + 2;
                    // Index 0 is pushed after the ordinary keyframes so the start marker is drawn
                    // on top of neighbours that round to the same pixel.
                    return kf.Index == 0 ? lastIndex + 1 : kf.Index;
                })
                .GroupBy(kf => (int)Math.Round(GetMilliseconds(kf) * timelineScale)))
            {
                var geometry = KeyframeGeometry;
                // First and Last of a group follow the sort above, so a group holding the start
                // keyframe may list it last; first is only true when it leads its group.
                bool first = keyframeGroup.First() == Keyframes.First();
                bool last = keyframeGroup.Last() == Keyframes.Last();
                bool turnToEast = false;
                
                bool needsClipping = true;
                if ((first || last) && KeyframeCapGeometry != null)
                {
                    geometry = KeyframeCapGeometry;
                    // The cap geometry faces west by default; only the end cap is rotated to face
                    // back into the timeline.
                    turnToEast = !first;
                    // Caps sit at the very edges and are drawn unclipped so the half-diamond stays
                    // whole at x = 0 and x = ActualWidth.
                    needsClipping = false;
                }
                
                if(geometry == null || geometry.Bounds == Rect.Empty)
                    continue;

                Brush fill = KeyframeFill;
                Pen stroke = KeyframeStroke;
                if (keyframeGroup.Contains(SelectedKeyframe))
                {
                    fill = KeyframeSelectedFill;
                    stroke = KeyframeSelectedStroke;
                }
                else if (keyframeGroup.Contains(_hoveredKeyframe))
                {
                    fill = KeyframeHoverFill;
                    stroke = KeyframeHoverStroke;
                }

                var geometryBounds = geometry.GetRenderBounds(stroke);
                var localCenter = Round(geometryBounds.TopLeft + new Vector(geometryBounds.Width / 2, geometryBounds.Height / 2));
                // Scales the marker to fill the control height. Example: with the default
                // 22-unit-high diamond plus a 1-unit stroke, about 23 units high, and ActualHeight
                // 23, scale is 1.
                var scale = Round(ActualHeight / geometryBounds.Height);

                if (needsClipping)
                    drawingContext.PushClip(clipGeometry);
                // Transforms are pushed outermost first: translate to the group's pixel offset,
                // scale around the local centre, then shift the geometry top to y = 0. The pops
                // below must match this count exactly, including the optional rotate and clip.
                drawingContext.PushTransform(new TranslateTransform(keyframeGroup.Key, 0));

                drawingContext.PushTransform(new ScaleTransform(scale, scale, localCenter.X, localCenter.Y));
                drawingContext.PushTransform(new TranslateTransform(0, Round(-geometryBounds.Top)));

                // Rotating 180 degrees around x = 0 mirrors the cap to the left of the offset, so
                // the end cap ends at the right edge.
                if (turnToEast)
                    drawingContext.PushTransform(new RotateTransform(180, 0, localCenter.Y));

                drawingContext.DrawGeometry(fill, stroke, geometry);

                // Overlapping keyframes get a second marker at half width inside the first, so the
                // group shows as more than one keyframe.
                if (keyframeGroup.Count() > 1)
                {
                    // Only x is halved; scaling around x = 0 keeps the inner marker anchored on
                    // the keyframe offset.
                    drawingContext.PushTransform(new ScaleTransform(0.5, 0.5, 0, localCenter.Y));

                    // unfortunately it's not possible to just change the scale pen coordinates
                    // and get back a smaller (width in our case) scaled geometry, therefore the pen size doing twice.
                    var outlineOverlappingPen = stroke.CloneCurrentValue();
                    // The pen is scaled along with the geometry, so its thickness is doubled to
                    // keep the inner outline about as wide as the outer one.
                    outlineOverlappingPen.Thickness *= 2;
                    drawingContext.DrawGeometry(fill, outlineOverlappingPen, geometry);

                    drawingContext.Pop();
                }

                if (turnToEast)
                    drawingContext.Pop();
                drawingContext.Pop();
                drawingContext.Pop();
                drawingContext.Pop();

                if (needsClipping)
                    drawingContext.Pop();
            }
        }

        /// <summary>
        /// Returns all visible keyframes.
        /// </summary>
        private IEnumerable<VideoPathKeyframe> GetVisibleKeyframes()
        {
            IEnumerable<VideoPathKeyframe> result = Keyframes.AsEnumerable();

            if (_keyframeFilter != null)
            {
                // The handlers are taken once so each is called per keyframe with the same args;
                // All stops at the first handler that rejects the keyframe.
                var filters = _keyframeFilter.GetInvocationList().Cast<EventHandler<KeyframeFilterEventArgs>>().ToArray();
                // This is lazily evaluated, so filter handlers run during each render enumeration
                // and not when this method returns.
                result = result.Where(kf =>
                {
                    var args = new KeyframeFilterEventArgs(kf);
                    return filters.All(filter =>
                    {
                        filter(this, args);
                        return args.Accept;
                    });
                });
            }

            return result;
        }

        /// <inheritdoc />
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            UpdateHoverKeyframes();
        }

        private void UpdateHoverKeyframes()
        {
            var oldHoveredKeyframe = _hoveredKeyframe;
            var oldInsertTarget = _insertKeyframeTarget;

            _hoveredKeyframe = null;
            _insertKeyframeTarget = null;

            if (!IsMouseOver || Keyframes == null)
                return;
            
            var scale = PixelsPerMillisecond;
            // A scale of 0 would make the divisions below infinite; 1 keeps the hit test finite
            // while the control has no width.
            if (scale.Equals(0.0)) // unlikely. unless ActualWidth = 0?
                scale = 1;

            int GetMillisecondsPixelOffset(VideoPathKeyframe kf) => (int)Math.Round(GetMilliseconds(kf) * scale);

            double timestamp = Mouse.GetPosition(this).X / scale;
            // The hit radius is half the keyframe geometry width plus 4 px, converted from pixels
            // into timeline milliseconds.
            double keyFramePadding = (KeyframeGeometry.Bounds.Width / 2 + 4) / scale;
            _hoveredKeyframe = GetKeyframeByBestTimestampMatch(timestamp, keyFramePadding);

            VideoPathKeyframe[] overlapping = null;
            if (_hoveredKeyframe != null)
            {
                var hoveredKeyframePixelOffset = GetMillisecondsPixelOffset(_hoveredKeyframe);
                // The overlap check uses the same whole pixel rounding as the render groups, so
                // the tooltip lists exactly the keyframes drawn as one marker.
                overlapping = Keyframes
                    .Where(kf => GetMillisecondsPixelOffset(kf) == hoveredKeyframePixelOffset)
                    .ToArray();
            }
            
            if(overlapping != null && overlapping.Length > 1)
            {
                // The tooltip and its timer are created lazily once and reused; the timer opens
                // the tooltip after the platform's initial show delay and then stops so it fires
                // only once.
                if (_keyframeOverlapTooltip == null)
                {
                    _keyframeOverlapTooltip = new ToolTip
                    {
                        PlacementTarget = this,
                        Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse,
                    };
                    _keyframeOverlapTooltipTimer = new System.Windows.Threading.DispatcherTimer(
                        TimeSpan.FromMilliseconds(ToolTipService.GetInitialShowDelay(this)), 
                        System.Windows.Threading.DispatcherPriority.Normal, 
                        (sender, args) =>
                        {
                            _keyframeOverlapTooltip.IsOpen = true;
                            _keyframeOverlapTooltipTimer.Stop();
                        }, Dispatcher);
                }
                // Indexes are shown 1-based; this takes the first and last of the list order, not
                // the extremes of a sorted range.
                _keyframeOverlapTooltip.Content = string.Format(Localization.VideoEditor.Keyframe_Overlap_Tooltip, overlapping.First().Index + 1, overlapping.Last().Index + 1);
                _keyframeOverlapTooltipTimer.Start();
            }
            else
                CancelOverlapTooltip();

            // Inserting is only offered between keyframes and never while a keyframe is hovered;
            // the target is the last keyframe lying before the cursor.
            if (_hoveredKeyframe == null && Keyframes.Count > 1)
            {
                // determine insert
                _insertKeyframeTarget = Keyframes.LastOrDefault(kf => GetMilliseconds(kf) < timestamp);
            }

            // Redraws only when hover or insert target changed, to avoid a render on every mouse
            // move.
            if (!ReferenceEquals(oldInsertTarget, _insertKeyframeTarget) || !ReferenceEquals(oldHoveredKeyframe, _hoveredKeyframe))
                InvalidateVisual();
        }

        private VideoPathKeyframe GetKeyframeByBestTimestampMatch(double timestamp, double keyFramePadding)
        {
            return Keyframes
                .Select(kf => new { kf, distance = Math.Abs(GetMilliseconds(kf) - timestamp) })
                .OrderBy(a => a.distance)
                .FirstOrDefault(a => a.distance < keyFramePadding)
                ?.kf;
        }

        /// <inheritdoc />
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // The command gets the index the new keyframe will take, one past the target; with no
            // insert target a click selects the hovered keyframe, or clears the selection when
            // nothing is hovered.
            if (_insertKeyframeTarget != null)
                InsertKeyframeCommand.Execute(_insertKeyframeTarget.Index + 1, this);
            else
                SetCurrentValue(SelectedKeyframeProperty, _hoveredKeyframe);

            base.OnMouseDown(e);
        }

        /// <inheritdoc />
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Hover state is cleared directly because UpdateHoverKeyframes depends on IsMouseOver,
            // which is already false here.
            _hoveredKeyframe = null;
            _insertKeyframeTarget = null;
            CancelOverlapTooltip();
            InvalidateVisual();
        }

        private void CancelOverlapTooltip()
        {
            if (_keyframeOverlapTooltip != null)
            {
                _keyframeOverlapTooltip.IsOpen = false;
                _keyframeOverlapTooltipTimer.Stop();
            }
        }

        /// <summary>
        /// Returns the keyframe's x position in timeline units: its Index on a zero-length path,
        /// otherwise its effective time in milliseconds.
        /// </summary>
        private double GetMilliseconds(VideoPathKeyframe kf) => _pathIsSingularity ? kf.Index : kf.EffectiveTimestamp.TotalMilliseconds;

        /// <summary>
        /// These Round helpers snap only when layout rounding is on, which the static constructor
        /// makes the default.
        /// </summary>
        private double Round(double value)
        {
            if (!UseLayoutRounding)
                return value;

            return Math.Round(value);
        }

        private Point Round(Point value)
        {
            if (!UseLayoutRounding)
                return value;

            return new Point(Math.Round(value.X), Math.Round(value.Y));
        }
    }
}
