using System.ComponentModel;

namespace App
{
    /// <summary>
    /// Refreshes the materials when the material selection changes while the renderer is running.
    /// </summary>
    public class MaterialSelectionWatcher
    {
        public MaterialSelectionWatcher(IApiProvider runner, ExportSettings settings, LiveSyncController handler)
        {
            settings.MaterialSelection.PropertyChanged += OnMaterialSelectionChanged;

            void OnMaterialSelectionChanged(object sender, PropertyChangedEventArgs args)
            {
                // Only changes to this one property count; others are ignored.
                if (args.PropertyName == EmbeddedStrings.GetString(32442))
                {
                    // Changes while stopped are not queued, so materials pick them up only through
                    // some later refresh.
                    if (runner.IsRunning)
                    {
                        handler.RefreshMaterials();
                    }
                }
            }
        }
    }
}
