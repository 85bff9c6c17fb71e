/*
 * Each Show call makes a fresh view model from the injected factory, fills in its default texts
 * and sets it as the DataContext of the window that the base class creates.
 */
using System;
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Feedback
{
    /// <summary>
    /// Opens the one feedback window, prefilled with the sender's name and address.
    /// </summary>
    public class FeedbackWindowFactory : WindowFactoryBase<FeedbackWindow>
    {
        private readonly Func<FeedbackViewModel> _viewModelFactory;

        public FeedbackWindowFactory(Func<FeedbackViewModel> viewModelFactory)
        {
            _viewModelFactory = viewModelFactory;
        }

        public FeedbackWindow Show()
        {
            return CreateAndShow(window =>
            {
                // Each call gets a new view model, so no entries carry over from an earlier
                // window.
                var viewModel = _viewModelFactory();
                viewModel.InitializeWithDefaultTexts();
                window.DataContext = viewModel;
            });
        }
    }
}
