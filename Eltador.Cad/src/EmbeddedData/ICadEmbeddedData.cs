namespace Eltador.Cad.EmbeddedData;

/// <summary>
/// API Interface for CAD's Embedded Data.
/// </summary>
public interface ICadEmbeddedData
{
    /// <summary>
    /// Gets the container for Eltador View related Embedded Data.
    /// </summary>
    ICadEmbeddedDataObjects EltadorViews { get; }

    /// <summary>
    /// Gets the container for Visual Setting Preset related Embedded Data.
    /// </summary>
    ICadEmbeddedDataObjects VisualSettingPresets { get; }

    /// <summary>
    /// Gets the container for Collaboration Issues related Embedded Data.
    /// </summary>
    ICadEmbeddedDataObjects CollaborationIssues { get; }

    /// <summary>
    /// Gets the container for the Site Context Configuration related Embedded Data.
    /// </summary>
    ICadEmbeddedDataObjects SiteContextConfiguration { get; }

    /// <summary>
    /// Gets the container for the Site Context Data related Embedded Data.
    /// </summary>
    ICadEmbeddedDataObjects SiteContextData { get; }

    /// <summary>
    /// Gets the container for the Building Performance related Embedded Data.
    /// </summary>
    ICadEmbeddedDataObjects BuildingPerformance { get; }

    /// <summary>
    /// Gets the container for the Room Detection related Embedded Data.
    /// </summary>
    ICadEmbeddedDataObjects RoomDetection { get; }
    /// <summary>
    /// Container for light preset embedded data. Like the other containers, it is only usable for
    /// documents whose SupportsEmbeddedData is true.
    /// </summary>
    ICadEmbeddedDataObjects LightPresets { get; }
}
