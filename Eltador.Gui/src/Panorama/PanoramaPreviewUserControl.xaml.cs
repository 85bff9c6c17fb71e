/*
 * Rotates a panorama preview while the mouse rests over one of two hover regions, easing the view
 * model's Rotation toward a target speed instead of jumping to it. Hover changes call
 * SetTargetSpeed, which attaches UpdateRotation to CompositionTarget.Rendering only when the view
 * is at rest. Each frame, CalcRotation applies constant acceleration to the shared _speed. The
 * handler detaches itself once speed returns to zero or the DataContext is gone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Eltador.Gui.Panorama
{
    /// <summary>
    /// Interaction logic for PanoramaPreviewUserControl.xaml
    /// </summary>
    public partial class PanoramaPreviewUserControl : UserControl
    {
        /// <summary>
        /// Speeds are in degrees per second, and the sign gives direction: negative turns left.
        /// </summary>
        private const double MaxRotationSpeed = 90;
        private const double Acceleration = 180; // deg/s²
        /// <summary>
        /// Seconds to wait after the first rendered frame before any rotation is applied.
        /// </summary>
        private const double Delay = 0.2;

        private TimeSpan? _lastRenderTime;
        private double _targetSpeed;
        private double _speed;

        public PanoramaPreviewUserControl()
        {
            InitializeComponent();
        }

        private void UpdateRotation(object sender, EventArgs e)
        {
            var dataContext = DataContext;
            if (Equals(dataContext, System.Windows.Data.BindingOperations.DisconnectedSource) ||
                dataContext is null)
            {
                CompositionTarget.Rendering -= UpdateRotation;
                return;
            }

            var vm = (PanoramaViewModel)dataContext;
            var renderingTime = ((RenderingEventArgs)e).RenderingTime;

            if (_lastRenderTime == null)
            {
                // The first frame only arms the timer. Setting it Delay into the future makes the
                // check below skip frames until the delay has passed.
                _lastRenderTime = renderingTime + TimeSpan.FromSeconds(Delay);
                return;
            }
            if (renderingTime < _lastRenderTime)
            {
                return;
            }

            var time = renderingTime - _lastRenderTime.Value;
            _lastRenderTime = renderingTime;

            var rotation = CalcRotation(ref _speed, _targetSpeed, time.TotalSeconds);

            // IEEERemainder keeps the angle within -180 to 180. For example, 170 + 20 = 190
            // becomes -170.
            vm.Rotation = Math.IEEERemainder(vm.Rotation + rotation, 360);

            if (_speed.Equals(0))
            {
                // The next SetTargetSpeed call re-attaches this handler, because it checks for
                // zero speed.
                CompositionTarget.Rendering -= UpdateRotation;
            }
        }

        /// <summary>
        /// Calculates the rotations and adjusts the given object for the given time.
        /// </summary>
        /// <param name="speed">The current speed of the object.</param>
        /// <param name="targetSpeed">The target speed of the object.</param>
        /// <param name="time">The change of time.</param>
        /// <returns>The rotations of the object.</returns>
        private static double CalcRotation(ref double speed, double targetSpeed, double time)
        {
            var direction = Math.Sign(targetSpeed - speed);

            if (direction == 0)
            {
                return speed * time; // no acceleration required
            }

            var acceleratedSpeed = speed + Acceleration * time * direction;

            // if the acceleratedSpeed need to be limited to targetSpeed
            if (Math.Sign(targetSpeed - acceleratedSpeed) != direction)
            {
                // Time after which the speed reaches targetSpeed. E.g. speed 0, target 90, time 1:
                // accelerated 180, limitTime = (90-0)/180 = 0.5 s.
                var limitTime = direction * (targetSpeed - speed) / Acceleration;

                // Distance is the average speed over the ramp plus constant target speed for the
                // remaining time. Continuing the example: 45 × 0.5 + 90 × 0.5 = 67.5 degrees.
                var rotation = (targetSpeed + speed) / 2 * limitTime + targetSpeed * (time - limitTime);

                speed = targetSpeed;
                return rotation;
            }
            else
            {
                // Speed changes linearly here, so distance is the mean speed times time. From 0
                // over 0.1 s, speed reaches 18 and the view turns 0.9 degrees.
                var rotation = (acceleratedSpeed + speed) / 2 * time;

                speed = acceleratedSpeed;
                return rotation;
            }
        }

        private void OnIsMouseDirectlyOverChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Equals(e.NewValue, true))
            {
                // Any sender other than RotateToLeft is treated as the right-turning region.
                if (ReferenceEquals(sender, RotateToLeft))
                {
                    SetTargetSpeed(-MaxRotationSpeed);
                }
                else
                {
                    SetTargetSpeed(MaxRotationSpeed);
                }
            }
            else
            {
                SetTargetSpeed(0);
            }
        }

        private void SetTargetSpeed(double speed)
        {
            if (_targetSpeed.Equals(speed))
            {
                return;
            }

            _targetSpeed = speed;

            // The handler is attached only from rest. While speed is nonzero it is still running
            // and picks up the new target on its next frame.
            if (_speed.Equals(0))
            {
                _lastRenderTime = null;
                CompositionTarget.Rendering += UpdateRotation;
            }
        }
    }
}
