using System;
using System.ComponentModel;
using Eltador.EltadorSettings;

namespace Eltador.Gui.Materials
{
    /// <summary>
    /// Base of the material editor's panels and texture slots: owns their settings and reports a
    /// change of any of them as <see cref="Changed" />, except while loading.
    /// </summary>
    public abstract class MaterialViewModelBase : ObservableObject, ISettingsOwner
    {
        private int _loadingDepth;

        /// <summary>
        /// Raised after a setting or a texture changed outside a Begin/EndLoading bracket.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// True between BeginLoading and the matching EndLoading; brackets may be nested.
        /// </summary>
        public bool Loading => _loadingDepth > 0;

        public void BeginLoading()
        {
            _loadingDepth++;
        }

        public void EndLoading()
        {
            if (_loadingDepth > 0)
            {
                _loadingDepth--;
            }
        }

        void ISettingsOwner.QueueTriggers(Action action)
        {
            action();
        }

        /// <summary>
        /// Creates a setting of this view model; its value changes are reported through
        /// <see cref="Changed" /> and as a change of the property named <paramref name="name" />.
        /// </summary>
        protected ICurrentSingleSetting<T> CreateSetting<T>(string name, T defaultValue = default)
        {
            var setting = new StandardSetting<T>(this, defaultValue);
            setting.SerializedValue = defaultValue;
            setting.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(ICurrentSingleSetting<T>.ActiveValue))
                {
                    RaisePropertyChanged(name);
                    OnChanged();
                }
            };
            return setting;
        }

        /// <summary>
        /// Forwards the changes of a child view model (a texture slot of a panel) as changes of
        /// this one.
        /// </summary>
        protected void Track(MaterialViewModelBase child)
        {
            child.Changed += (sender, e) => OnChanged();
        }

        protected void OnChanged()
        {
            if (!Loading)
            {
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
