/*
 * Markup extension that yields one Style from two. A new style based on BaseStyle receives every
 * setter and trigger of MergeStyle and of MergeStyle's BasedOn chain.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using Eltador.ExtensionMethods;

namespace Eltador.Gui.Extensions {
    [MarkupExtensionReturnType(typeof(Style))]
    public class MergedStylesExtension : MarkupExtension {
        public Style BaseStyle { get; set; }
        public Style MergeStyle { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) {
            // BaseStyle is required, so a missing one throws InvalidOperationException when the
            // XAML is loaded. A missing MergeStyle simply returns BaseStyle itself.
            if (BaseStyle == null)
                throw new InvalidOperationException();

            if (MergeStyle == null)
                return BaseStyle;

            // Because the new style is based on BaseStyle, it already inherits BaseStyle's
            // setters, so only MergeStyle's content has to be copied in.
            var style = new Style(BaseStyle.TargetType, BaseStyle);

            MergeIntoTargetStyle(style, MergeStyle);

            return style;
        }

        private static void MergeIntoTargetStyle(Style targetStyle, Style mergeStyle) {
            // Recursing before adding means the deepest ancestor's setters and triggers go in
            // first, followed by those of each more derived style.
            if (mergeStyle.BasedOn != null)
                MergeIntoTargetStyle(targetStyle, mergeStyle.BasedOn);

            mergeStyle.Setters.ForEach(setter => targetStyle.Setters.Add(setter));
            mergeStyle.Triggers.ForEach(trigger => targetStyle.Triggers.Add(trigger));
        }
    }
}
