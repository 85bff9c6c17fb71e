/*
 * Defines a fixed set of named icon entries, each pairing a light-mode and a dark-mode icon file
 * name. The constructor is private, so the static readonly fields are the only instances, and
 * callers pick from them instead of building new pairs. Every field is created once when the class
 * is first used, and both names are read-only afterwards.
 */
namespace Eltador;

/// <summary>
/// All file names required for the icons of the available Eltador commands.
/// </summary>
/// <param name="lightModeFilename">File name of the icon in light mode.</param>
/// <param name="darkModeFilename">File name of the icon in dark mode.</param>
public class IconFilename
{
    /// <summary>
    /// Private so no code outside the class can add entries.
    /// </summary>
    private IconFilename(string lightModeFilename, string darkModeFilename)
    {
        LightModeFilename = lightModeFilename;
        DarkModeFilename = darkModeFilename;
    }

    /// <summary>
    /// Holds a bare file name with no directory, or an empty string for None.
    /// </summary>
    public string LightModeFilename { get; }

    public string DarkModeFilename { get; }

    /// <summary>
    /// None stands for no icon; both of its names are empty strings.
    /// </summary>
    public static readonly IconFilename None = new IconFilename(string.Empty, string.Empty);

    /// <summary>
    /// Uses the same file for both modes; every other entry except None gives dark mode a separate
    /// file ending in _Dark.
    /// </summary>
    public static readonly IconFilename Eltador = new("Eltador_Icon.png", "Eltador_Icon.png");

    public static readonly IconFilename EltadorStart = new("Eltador_Start.png", "Eltador_Start_Dark.png");

    public static readonly IconFilename EltadorPause = new("Eltador_Pause.png", "Eltador_Pause_Dark.png");

    public static readonly IconFilename CameraSync = new("Sync_Views.png", "Sync_Views_Dark.png");

    public static readonly IconFilename CameraSyncStart = new("Sync_Camera_Start.png", "Sync_Camera_Start_Dark.png");

    public static readonly IconFilename CameraSyncPause = new("Sync_Camera_Pause.png", "Sync_Camera_Pause_Dark.png");

    public static readonly IconFilename LiveCameraStart = new("Live_Camera_Start.png", "Live_Camera_Start_Dark.png");

    public static readonly IconFilename LiveCameraPause = new("Live_Camera_Pause.png", "Live_Camera_Pause_Dark.png");

    public static readonly IconFilename Screenshot = new("Render_Image.png", "Render_Image_Dark.png");

    public static readonly IconFilename AssetLibrary = new("Asset_Library.png", "Asset_Library_Dark.png");

    public static readonly IconFilename MaterialLibrary = new("Material_Library.png", "Material_Library_Dark.png");

    public static readonly IconFilename MaterialEditor = new("Material_Editor.png", "Material_Editor_Dark.png");

    public static readonly IconFilename UploadManagement = new("Uploads.png", "Uploads_Dark.png");

    public static readonly IconFilename Sound = new("Sound_Source.png", "Sound_Source_Dark.png");

    public static readonly IconFilename Settings = new("General_Settings.png", "General_Settings_Dark.png");

    public static readonly IconFilename Feedback = new("Support.png", "Support_Dark.png");

    public static readonly IconFilename About = new("About.png", "About_Dark.png");

    public static readonly IconFilename Shop = new("Store.png", "Store_Dark.png");

    public static readonly IconFilename UserArea = new("Account_Yes.png", "Account_Yes_Dark.png");

    public static readonly IconFilename UserAreaX = new("Account_No.png", "Account_No_Dark.png");

    public static readonly IconFilename LiveUpdates = new("Live_Update.png", "Live_Update_Dark.png");

    public static readonly IconFilename ActiveDocument = new("Active_Document.png", "Active_Document_Dark.png");

    public static readonly IconFilename EltadorObjects = new("Eltador_Objects.png", "Eltador_Objects_Dark.png");
}
