/*
 * Holds the state of one long operation for a progress window, and each setter raises a change
 * notification through SetProperty so bound views update. Every SetProgress, SetBasedProgress and
 * SetIndeterminate call ends in Set, which replaces mode, maximum, value, title and text together.
 * Completed and Canceled are only ever set to true by the code shown. Cancelling is possible only
 * after SetCancellationTokenSource has handed in a source.
 */
using System.Threading;
using System.Windows.Input;

namespace Eltador.Gui
{
    /// <summary>
    /// The state of one long operation as a progress window shows it: a percentage, a fraction or an
    /// indeterminate bar with a title and text. Cancelling cancels the token source handed in, if any.
    /// </summary>
    public class ProgressInfo : ObservableObject, IProgressInfo
    {
        private CancellationTokenSource _cancellationTokenSource;
        private string _title;
        private string _text;
        private bool _completed;
        private bool _canceled;
        private ProgressMode _mode = ProgressMode.Indeterminate;
        private int _value;
        private int _maximum = 100;

        public ProgressInfo()
        {
            // The command stays disabled until a token source is set, and again once the operation
            // is cancelled or completed.
            CancelCommand = new RelayCommand(_ => Cancel(), _ => _cancellationTokenSource != null && !Canceled && !Completed);
        }

        public ICommand CancelCommand { get; }

        public string Title { get => _title; private set => SetProperty(ref _title, value); }

        public string Text { get => _text; private set => SetProperty(ref _text, value); }

        public bool Completed { get => _completed; private set => SetProperty(ref _completed, value); }

        public bool Canceled { get => _canceled; private set => SetProperty(ref _canceled, value); }

        public ProgressMode Mode { get => _mode; private set => SetProperty(ref _mode, value); }

        public int Value { get => _value; private set => SetProperty(ref _value, value); }

        public int Maximum { get => _maximum; private set => SetProperty(ref _maximum, value); }

        /// <summary>
        /// A part of the whole: <paramref name="partialProgress"/> percent of a part that spans
        /// <paramref name="totalProgress"/> percent, starting at <paramref name="baseProgress"/> percent.
        /// </summary>
        public void SetBasedProgress(int baseProgress, int partialProgress, int totalProgress, string title, string text = null)
        {
            // Multiplying before dividing keeps precision: base 40, partial 50, total 20 gives 40
            // + 1000 / 100 = 50. Integer division rounds down, so partial 33 of total 10 adds 3,
            // giving 43.
            SetProgress(baseProgress + partialProgress * totalProgress / 100, title, text);
        }

        public void SetProgress(int absoluteProgressPercentage, string title, string text = null)
        {
            Set(ProgressMode.Percentage, absoluteProgressPercentage, 100, title, text);
        }

        public void SetProgress(int current, int maximum, string title, string text = null)
        {
            Set(ProgressMode.Fraction, current, maximum, title, text);
        }

        public void SetIndeterminate(string title, string text = null)
        {
            // The value and maximum are reset too, so a later percentage or fraction starts from
            // clean state.
            Set(ProgressMode.Indeterminate, 0, 100, title, text);
        }

        public void SetCancellationTokenSource(CancellationTokenSource cancellationTokenSource)
        {
            _cancellationTokenSource = cancellationTokenSource;
        }

        public void Complete()
        {
            Completed = true;
        }

        private void Cancel()
        {
            // Canceled is true before the source is cancelled, so callbacks registered on its
            // token already see it.
            Canceled = true;
            _cancellationTokenSource?.Cancel();
        }

        private void Set(ProgressMode mode, int value, int maximum, string title, string text)
        {
            // Notifications fire one property at a time, so a listener can briefly see the new
            // mode with the old value.
            Mode = mode;
            Maximum = maximum;
            Value = value;
            Title = title;
            Text = text;
        }
    }
}
