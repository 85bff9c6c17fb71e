namespace Eltador.Cad;

/// <summary>
/// What the licence and sign-in allow, as the renderer side tells the CAD host, so its store and feature buttons
/// follow them.
/// </summary>
public class LicenseState
{
    public bool ShowStore { get; set; }

    public bool IsFeatureScreenshotAvailable { get; set; }

    public bool IsFeatureStartEltadorAvailable { get; set; }

    public bool IsUserLoggedIn { get; set; }
}
