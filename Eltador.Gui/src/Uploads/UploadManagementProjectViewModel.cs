/*
 * Holds one project name for the upload list, plus a flag, raised through SetProperty, telling
 * whether that project has uploads ready to migrate.
 */
using Eltador.Panorama;
using Eltador.WebStandalone;
using Eltador.Comparers;

namespace Eltador.Gui.Uploads;

public class UploadManagementProjectViewModel : ObservableObject
{
    public string Name { get; init; }
    private bool _containsMigrationReadyContent;
    public bool ContainsMigrationReadyContent
    {
        get => _containsMigrationReadyContent;
        set => SetProperty(ref _containsMigrationReadyContent, value);
    }
}
