using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// An attached property that defines the look when inherited from a <see cref="Window"/> to its controls.
    /// </summary>
    public static class EltadorThemes
    {
        /// <summary>
        /// A representation of the theme in use.
        /// </summary>
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.RegisterAttached(
            "Theme",
            typeof(EltadorTheme),
            typeof(EltadorThemes),
            new FrameworkPropertyMetadata(EltadorTheme.None, FrameworkPropertyMetadataOptions.Inherits, OnThemeChanged));

        /// <summary>
        /// FrameworkElement.DefaultStyleKeyProperty is protected. A nested subclass is the only
        /// place this class can read it from.
        /// </summary>
        private static readonly DependencyProperty DefaultStyleKeyProperty = new DefaultStylePropertyExtractor().DefaultStyleKeyProperty;

        /// <summary>
        /// Every enum value needs an entry, because OnThemeChanged indexes this map and would throw
        /// KeyNotFoundException otherwise. None maps to null, so switching to or from it skips
        /// removing or merging.
        /// </summary>
        private static readonly Dictionary<EltadorTheme, ThemeDefinition> ThemeDefinitions = new Dictionary<EltadorTheme, ThemeDefinition>
        {
            [EltadorTheme.None] = null,
            [EltadorTheme.Default] = new ThemeDefinition("Eltador.Core.Gui"),
            [EltadorTheme.Renderer] = new ThemeDefinition("Eltador.Core.Gui.Renderer")
        };

        /// <summary>
        /// Gets the value of the <see cref="ThemeProperty"/> for the given <see cref="FrameworkElement"/>.
        /// </summary>
        public static EltadorTheme GetTheme(FrameworkElement obj)
        {
            return (EltadorTheme)obj.GetValue(ThemeProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="ThemeProperty"/> for the given <see cref="Window"/>.
        /// </summary>
        public static void SetTheme(Window window, EltadorTheme value)
        {
            window.SetValue(ThemeProperty, value);
        }

        private static void OnThemeChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Theme inherits, so this runs for every descendant element. Elements whose type
            // registers no default style key, or that override the default style, are left alone.
            var controlDefaultStyleKey = DefaultStyleKeyProperty.GetMetadata(dependencyObject).DefaultValue;
            if (controlDefaultStyleKey == null || (bool)dependencyObject.GetValue(FrameworkElement.OverridesDefaultStyleProperty))
            {
                return;
            }

            var window = dependencyObject as Window;

            var oldTheme = (EltadorTheme)e.OldValue;
            var oldThemeDefinition = ThemeDefinitions[oldTheme];
            var newTheme = (EltadorTheme)e.NewValue;
            var newThemeDefinition = ThemeDefinitions[newTheme];

            if (oldThemeDefinition != null)
            {
                window?.Resources.MergedDictionaries.Remove(oldThemeDefinition.DynamicResources);

                bool IdentifierMatches(Type identifier)
                {
                    return dependencyObject.GetValue(DefaultStyleKeyProperty) is ComponentResourceKey componentResourceKey &&
                        componentResourceKey.TypeInTargetAssembly == identifier;
                }

                // The type's own key is restored only if the old theme set the current key. Keys
                // assigned elsewhere survive a theme switch.
                if (IdentifierMatches(oldThemeDefinition.Identifier))
                {
                    dependencyObject.SetValue(DefaultStyleKeyProperty, controlDefaultStyleKey);
                }
            }

            if (newThemeDefinition != null)
            {
                // Only control types listed by the theme get a key that pairs the theme Identifier
                // with the type.
                if (controlDefaultStyleKey is Type controlType &&
                    newThemeDefinition.Types.Contains(controlType))
                {
                    dependencyObject.SetCurrentValue(
                        DefaultStyleKeyProperty,
                        new ComponentResourceKey(newThemeDefinition.Identifier, controlDefaultStyleKey));
                }

                if (window != null)
                {
                    // Before initialization the merge waits for Initialized, so it happens after
                    // the window's markup has been applied.
                    if (!window.IsInitialized)
                    {
                        void ApplyStyles(object sender, EventArgs eventArgs)
                        {
                            window.Resources.MergedDictionaries.Add(newThemeDefinition.DynamicResources);
                        }

                        window.Initialized += ApplyStyles;
                    }
                    else
                    {
                        window.Resources.MergedDictionaries.Add(newThemeDefinition.DynamicResources);
                    }
                }
            }
        }

        /// <summary>
        /// A pseudo-work-around that allows extracting protected properties through inheritance.
        /// </summary>
        /// <remarks>
        /// This is a hack that *should* work as long as the target classes <i>do not</i> override
        /// those properties. <b>Only use if you know what you're doing.</b>
        /// </remarks>
        private class DefaultStylePropertyExtractor : FrameworkElement
        {
            public DependencyProperty DefaultStyleKeyProperty => FrameworkElement.DefaultStyleKeyProperty;
        }
    }
}
