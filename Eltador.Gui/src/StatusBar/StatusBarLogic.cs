/*
 * Attached properties that feed a shared status bar text provider. Setting IsStatusBarHost on an
 * element creates a provider there. An inheriting property then hands that same instance to every
 * element beneath it. An element with StatusBarText subscribes to its own mouse events. On enter
 * it writes its text and info level into the provider, and on leave it resets them. Every callback
 * and handler throws InvalidOperationException when the element is not a FrameworkElement.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Eltador.Gui.UserControls;

namespace Eltador.Gui.StatusBar
{
    public static class StatusBarLogic
    {
        public static readonly DependencyProperty IsStatusBarHostProperty =
            DependencyProperty.RegisterAttached("IsStatusBarHost",
                                                typeof (bool),
                                                typeof (StatusBarLogic),
                                                new PropertyMetadata(false, PropertyChangedCallback));

        /// <summary>
        /// Inherits makes any element in the host's subtree resolve the host's instance through
        /// GetStatusBarTextProvider, unless it is overridden lower down.
        /// </summary>
        public static readonly DependencyProperty StatusBarTextProviderProperty =
            DependencyProperty.RegisterAttached("StatusBarTextProvider",
                                                typeof (StatusBarTextProvider),
                                                typeof (StatusBarLogic),
                                                new FrameworkPropertyMetadata(null,
                                                                              FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty StatusBarTextProperty =
            DependencyProperty.RegisterAttached("StatusBarText",
                                                typeof (string),
                                                typeof (StatusBarLogic),
                                                new PropertyMetadata(null, StatusBarText_ChangedCallback));

        public static readonly DependencyProperty StatusBarInfoLevelProperty =
            DependencyProperty.RegisterAttached("StatusBarInfoLevel",
                                                typeof (StatusBarInfoLevel),
                                                typeof (StatusBarLogic),
                                                new PropertyMetadata(StatusBarInfoLevel.INFO,
                                                                     StatusBarInfoLevel_ChangedCallback));

        /// <summary>
        /// Only real flips act. Going from false to true creates a fresh provider on the host, and
        /// going from true to false clears it. Re-setting the same value changes nothing.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (bool) e.OldValue;
            var newValue = (bool) e.NewValue;

            if (oldValue == false && newValue == true)
            {
                SetStatusBarTextProvider(d, new StatusBarTextProvider());
            }
            else if (oldValue == true && newValue == false)
            {
                SetStatusBarTextProvider(d, null);
            }
        }

        public static bool GetIsStatusBarHost(DependencyObject d)
        {
            return (bool) d.GetValue(IsStatusBarHostProperty);
        }

        public static void SetIsStatusBarHost(DependencyObject d, object value)
        {
            d.SetValue(IsStatusBarHostProperty, value);
        }

        public static StatusBarTextProvider GetStatusBarTextProvider(DependencyObject d)
        {
            return (StatusBarTextProvider) d.GetValue(StatusBarTextProviderProperty);
        }

        public static void SetStatusBarTextProvider(DependencyObject d, object value)
        {
            d.SetValue(StatusBarTextProviderProperty, value);
        }

        public static string GetStatusBarText(DependencyObject d)
        {
            return (string) d.GetValue(StatusBarTextProperty);
        }

        public static void SetStatusBarText(DependencyObject d, object value)
        {
            d.SetValue(StatusBarTextProperty, value);
        }

        public static StatusBarInfoLevel GetStatusBarInfoLevel(DependencyObject d)
        {
            return (StatusBarInfoLevel) d.GetValue(StatusBarInfoLevelProperty);
        }

        public static void SetStatusBarInfoLevel(DependencyObject d, object value)
        {
            d.SetValue(StatusBarInfoLevelProperty, value);
        }

        /// <summary>
        /// The mouse handlers are attached only on a null-to-value change and detached only on a
        /// value-to-null change. Changing from one text to another therefore keeps exactly one
        /// subscription. If the element is hovered, a new text shows at once, and a cleared text
        /// empties the bar.
        /// </summary>
        private static void StatusBarText_ChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement fe)
            {
                if (e.OldValue != null && e.NewValue == null)
                {
                    fe.MouseEnter -= Element_OnMouseEnter;
                    fe.MouseLeave -= Element_OnMouseLeave;

                    if (fe.IsMouseOver)
                    {
                        ClearStatusBarText(fe);
                    }
                }
                else if (e.OldValue == null && e.NewValue != null)
                {
                    fe.MouseEnter += Element_OnMouseEnter;
                    fe.MouseLeave += Element_OnMouseLeave;
                }

                if (e.NewValue != null)
                {
                    if (fe.IsMouseOver)
                    {
                        DisplayStatusBarText(fe);
                    }
                }
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// A level change is forwarded only while the element is hovered, so an element the mouse
        /// is not over never overwrites the bar. Only the level is sent; the text is left as it is.
        /// </summary>
        private static void StatusBarInfoLevel_ChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement fe)
            {
                if (fe.IsMouseOver)
                {
                    var statusBarTextProvider = GetStatusBarTextProvider(fe);
                    if (statusBarTextProvider != null)
                    {
                        statusBarTextProvider.InfoLevel = GetStatusBarInfoLevel(fe);
                    }
                }
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        private static void Element_OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                DisplayStatusBarText(element);
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Copies both the text and the level, so the bar shows the hovered element's pair
        /// together. Without a provider this does nothing.
        /// </summary>
        private static void DisplayStatusBarText(FrameworkElement element)
        {
            var provider = GetStatusBarTextProvider(element);
            if (provider != null)
            {
                provider.Text      = GetStatusBarText(element);
                provider.InfoLevel = GetStatusBarInfoLevel(element);
            }
        }

        private static void Element_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                ClearStatusBarText(element);
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Resets to empty text and INFO, which is the registered default level. Without a provider
        /// this does nothing.
        /// </summary>
        private static void ClearStatusBarText(FrameworkElement element)
        {
            var provider = GetStatusBarTextProvider(element);
            if (provider != null)
            {
                provider.Text      = "";
                provider.InfoLevel = StatusBarInfoLevel.INFO;
            }
        }
    }
}
