/*
 * A fixed-width progress window, built in code, that binds its title, text, bar and cancel button
 * to the IProgressInfo in its DataContext. Changing the DataContext moves the PropertyChanged
 * subscription from the old info to the new one. Each change is queued onto the window's
 * dispatcher, where it refreshes the bar mode and closes the window once the progress has
 * completed or been cancelled.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Eltador.Gui.Progress
{
    /// <summary>
    /// Shows an <see cref="IProgressInfo"/> (its DataContext): title, text, a bar and a cancel button; it closes
    /// itself once the progress is completed.
    /// </summary>
    public class ProgressWindow : InteropWindow
    {
        private readonly ProgressBar _progressBar;

        public ProgressWindow()
        {
            Width = 400;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            // Binding paths come from IProgressInfo member names, so they resolve against whatever
            // DataContext is set later.
            SetBinding(TitleProperty, new Binding(nameof(IProgressInfo.Title)));

            var text = new TextBlock { TextWrapping = TextWrapping.Wrap };
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(IProgressInfo.Text)));
            _progressBar = new ProgressBar { Height = 16, Margin = new Thickness(0, 6, 0, 0) };
            // OneWay keeps the bar from writing its value back into the progress info.
            _progressBar.SetBinding(RangeBase.ValueProperty, new Binding(nameof(IProgressInfo.Value)) { Mode = BindingMode.OneWay });
            _progressBar.SetBinding(RangeBase.MaximumProperty, new Binding(nameof(IProgressInfo.Maximum)));
            var cancel = new Button
            {
                Content = Localization.Miscellaneous.Generic_Cancel_Button,
                HorizontalAlignment = HorizontalAlignment.Right,
                MinWidth = 80,
                Margin = new Thickness(0, 6, 0, 0)
            };
            cancel.SetBinding(Button.CommandProperty, new Binding(nameof(IProgressInfo.CancelCommand)));

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(text);
            panel.Children.Add(_progressBar);
            panel.Children.Add(cancel);
            Content = panel;

            DataContextChanged += OnDataContextChanged;
            // Update can run before the window is loaded, when it will not close it. This replays
            // Update once loaded, so progress that ended in between still closes the window.
            Loaded += (_, _) => { if (DataContext is IProgressInfo progressInfo) Update(progressInfo); };
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is IProgressInfo oldInfo)
            {
                oldInfo.PropertyChanged -= ProgressInfo_PropertyChanged;
            }
            if (e.NewValue is IProgressInfo newInfo)
            {
                newInfo.PropertyChanged += ProgressInfo_PropertyChanged;
                Update(newInfo);
            }
        }

        private void ProgressInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // PropertyChanged may be raised on another thread, so the refresh is queued on the
            // window's dispatcher with InvokeAsync, which does not wait.
            Dispatcher.InvokeAsync(() => Update((IProgressInfo)sender));
        }

        private void Update(IProgressInfo progressInfo)
        {
            _progressBar.IsIndeterminate = progressInfo.Mode == ProgressMode.Indeterminate;
            // Close is called only once IsLoaded is true; before that, the Loaded handler repeats
            // this check.
            if ((progressInfo.Completed || progressInfo.Canceled) && IsLoaded)
            {
                Close();
            }
        }
    }
}
