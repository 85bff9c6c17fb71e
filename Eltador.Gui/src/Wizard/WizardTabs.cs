using System.Windows;

namespace Eltador.Gui.Wizard
{
    /// <summary>
    /// Marks a wizard (a tab control whose tabs are its steps) as completed, so its view can show the finished
    /// state and closing no longer reads as cancelling.
    /// </summary>
    public static class WizardTabs
    {
        public static readonly DependencyProperty IsCompletedProperty = DependencyProperty.RegisterAttached(
            "IsCompleted", typeof(bool), typeof(WizardTabs), new PropertyMetadata(false));

        public static bool GetIsCompleted(DependencyObject element) => (bool)element.GetValue(IsCompletedProperty);

        public static void SetIsCompleted(DependencyObject element, bool value) => element.SetValue(IsCompletedProperty, value);
    }
}
