/*
 * Holds the current project name and a scene-changed event, and always reports that a scene can be
 * selected; callers pass the new scene to RaiseSceneChanged to notify subscribers.
 */
using System;
using System.ComponentModel;

namespace App
{
    public class ProjectSceneSource : IViewOverrides, IProjectSelection, INotifyPropertyChanged
    {
        private string _currentProjectName;

        public bool CanSelectScene
        {
            get
            {
                return true;
            }
        }

        public string CurrentProjectName
        {
            get { return _currentProjectName; }
            set { SetFieldValue(ref _currentProjectName, value, "CurrentProjectName"); }
        }

        public event EventHandler<SceneChangedEventArgs> SceneChanged;

        public void RaiseSceneChanged(SceneInfo scene)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot make the call fail.
            var temp = SceneChanged;
            if (temp == null)
                return;
            temp(this, new SceneChangedEventArgs(scene));
        }
    }
}
