namespace ClippingPlanes
{
    using System;
    using System.ComponentModel;


    public class ProjectViewModel
        : IProjectContext, IProjectNotifier, INotifyPropertyChanged
    {
        /// <summary>
        /// Determines if a scene can be selected in the panel's UI
        /// </summary>
        public bool CanSelectScene
        {
            // Always false, so the panel never offers scene selection.
            get { return false; }
        }

        private string currentProjectName;

        /// <summary>
        /// Name of the currently active project
        /// </summary>
        public string CurrentProjectName
        {
            get { return this.currentProjectName; }
            // Raises a change notification only when the value differs; the result is not used.
            set { bool changed = SetProperty(ref currentProjectName, value, Strings.Get(2116)); }
        }

        public void ApplyScene(SceneContext scene)
        {
            // Always throws, so callers must not apply scenes through this view model.
            throw new InvalidOperationException();
        }

        event EventHandler<ProjectChangedEventArgs> IProjectNotifier.ProjectChanged
        {
            // Handlers are discarded, so ProjectChanged never fires.
            add { } remove { }
        }
    }
}
