/*
 * Change-notifying progress state exposes title, text, mode, value, maximum, completed and
 * canceled flags, and a cancel command. Setters cover percentage, fraction, indeterminate and
 * based progress, and text defaults to null in each of them.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows.Input;

namespace Eltador.Gui
{
    public interface IProgressInfo : INotifyPropertyChanged
    {
        ICommand CancelCommand { get; }

        string Title { get; }

        string Text { get; }

        bool Completed { get; }

        bool Canceled { get; }

        ProgressMode Mode { get; }

        int Value { get; }

        int Maximum { get; }

        void SetBasedProgress(int baseProgress, int partialProgress, int totalProgress, string title, string text = null);

        void SetProgress(int absoluteProgressPercentage, string title, string text = null);

        /// <summary>
        /// The overloads differ by arity: two ints give current and maximum, while one int gives an
        /// absolute percentage, so SetProgress(3, 10, t) and SetProgress(30, t) are different
        /// calls.
        /// </summary>
        void SetProgress(int current, int maximum, string title, string text = null);

        void SetIndeterminate(string title, string text = null);

        void SetCancellationTokenSource(CancellationTokenSource cancellationTokenSource);

        void Complete();
    }
}
