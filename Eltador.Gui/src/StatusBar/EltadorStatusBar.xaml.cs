/*
 * On load, the control reads the StatusBarTextProvider inherited from its host and uses it as its
 * DataContext. It then restarts a marquee whenever the provider raises PropertyChanged. Each
 * restart stops any running animation and puts the text back at a left offset of 4. After the next
 * layout pass, text wider than the host minus 8 pixels is scrolled left in a repeating storyboard.
 * Unloading detaches the handler and clears the DataContext, so a reload picks up the provider
 * again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Eltador.Gui.StatusBar
{
    /// <summary>
    ///     Interaction logic for EltadorStatusBar.xaml
    /// </summary>
    public partial class EltadorStatusBar
    {
        private StatusBarTextProvider _statusBarTextProvider;
        private Storyboard            _storyBoard;

        public EltadorStatusBar()
        {
            InitializeComponent();
        }

        private void StatusBar_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The provider is null when no ancestor is marked IsStatusBarHost. In that case
            // nothing is subscribed and the DataContext is left untouched.
            _statusBarTextProvider =
                GetValue(StatusBarLogic.StatusBarTextProviderProperty) as StatusBarTextProvider;

            if (_statusBarTextProvider != null)
            {
                _statusBarTextProvider.PropertyChanged += StatusBarProvider_OnPropertyChangedAnimate;
                DataContext = _statusBarTextProvider;
            }
        }

        private void EltadorStatusBar_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_statusBarTextProvider != null)
            {
                _statusBarTextProvider.PropertyChanged -= StatusBarProvider_OnPropertyChangedAnimate;
                _statusBarTextProvider = null;
                DataContext = null;
            }
        }

        private void StatusBarProvider_OnPropertyChangedAnimate(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _storyBoard?.Stop(Marquee);

            Marquee.SetValue(Canvas.LeftProperty, 4.0);
            // The width can only be measured after the new text has been laid out, so the work is
            // deferred to LayoutUpdated. The handler removes itself first, so it runs once per
            // change.
            Marquee.LayoutUpdated += MarqueeOnLayoutUpdated;
        }

        private void MarqueeOnLayoutUpdated(object sender, EventArgs e)
        {
            Marquee.LayoutUpdated -= MarqueeOnLayoutUpdated;

            // Example: host 200 and text 250 give an offset of -58. That makes 0.04 × 58 = 2.32 s
            // of scrolling and a storyboard cycle of 5.32 s, so the text rests for 3 s before each
            // repeat. A positive offset means the text fits, and it stays at 4 with no animation.
            var offset = MarqueeHost.ActualWidth - 8 - Marquee.ActualWidth;
            if (offset > 0)
            {
                return;
            }

            var duration = TimeSpan.FromSeconds(0.04 * Math.Abs(offset));

            var storyBoardLeftAnimation = new DoubleAnimation
            {
                From     = 4,
                To       = offset,
                Duration = new Duration(duration)
            };

            _storyBoard = new Storyboard
            {
                BeginTime      = TimeSpan.FromSeconds(1),
                RepeatBehavior = RepeatBehavior.Forever,
                Duration       = duration.Add(TimeSpan.FromSeconds(3))
            };
            Storyboard.SetTarget(storyBoardLeftAnimation, Marquee);
            Storyboard.SetTargetProperty(storyBoardLeftAnimation, new PropertyPath(Canvas.LeftProperty));
            _storyBoard.Children.Add(storyBoardLeftAnimation);
            // isControllable true is required for the Stop(Marquee) call in the property-change
            // handler to halt this storyboard.
            _storyBoard.Begin(Marquee, true);
        }
    }
}
