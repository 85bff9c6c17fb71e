using System.Windows;
using Unity;

namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// A window factory whose <see cref="WindowFactoryBase{TWindow}.LastWindowState"/> outlives the
    /// session: it is read from the <see cref="WindowStateStore"/> when the store is handed in and
    /// written back each time a window of this kind closes.
    /// </summary>
    public abstract class StoredStateWindowFactoryBase<TWindow> : WindowFactoryBase<TWindow> where TWindow : Window
    {
        private WindowStateStore _windowStateStore;

        [Dependency]
        public WindowStateStore WindowStateStore
        {
            get => _windowStateStore;
            set
            {
                _windowStateStore = value;
                LastWindowState ??= value?.Load(WindowKey);
            }
        }

        /// <summary>
        /// The name the placement is stored under.
        /// </summary>
        protected virtual string WindowKey => typeof(TWindow).FullName;

        protected override void OnWindowClosed(TWindow window)
        {
            base.OnWindowClosed(window);
            _windowStateStore?.Save(WindowKey, LastWindowState);
        }
    }
}
