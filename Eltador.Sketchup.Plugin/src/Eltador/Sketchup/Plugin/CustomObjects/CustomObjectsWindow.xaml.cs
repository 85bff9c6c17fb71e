/*
 * Code-behind for the license-gated custom objects window. It sets a horizontal license overlay
 * before loading its XAML, and gives the draggable header template part the light blue theme.
 */
using System.Windows.Interop;
using Eltador.Base.Extensions;
using Eltador.Gui;
using Eltador.Gui.Licensing;
using Eltador.Sketchup.Plugin.Bridges;
using Eltador.Sketchup.Plugin.Commands;
using Eltador.Sketchup.Plugin.DataManagement.Cursor;
using Eltador.Sketchup.Plugin.Dependencies;

namespace Eltador.Sketchup.Plugin.CustomObjects
{
    [LicenseRequired]
    public partial class CustomObjectsWindow : InteropWindow
    {
        public CustomObjectsWindow()
        {
            // The overlay orientation is set before InitializeComponent, so it is in place when
            // the XAML content loads.
            WindowLicense.SetOverlayOrientation(this, System.Windows.Controls.Orientation.Horizontal);
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // GetTemplateChild returns null when the template has no part with this name, and
            // SetValue would then throw.
            GetTemplateChild(@"FeaturesDraggableHeader").SetValue(Eltador.Core.Gui.EltadorThemes.ThemeProperty, Eltador.Core.Gui.EltadorTheme.LightBlue);
        }
    }
}
