namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// What the loading window shows while the renderer starts.
    /// </summary>
    public class LoadingWindowViewModel : ObservableObject
    {
        private string _text = Localization.Miscellaneous.Generic_Loading_Name;

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }
    }
}
