namespace Eltador.Panorama
{
  [System.Serializable]
  public class PanoramaServerStateData
  {
    /// <summary>
    /// Defaults to true, so a newly created state counts as valid until something sets it
    /// otherwise.
    /// </summary>
    public bool IsValid { get; set; } = true;

    /// <summary>
    /// Explicit parameterless constructor keeps the type creatable by serializers that require one.
    /// </summary>
    public PanoramaServerStateData()
    {

    }

    public string ViewId { get; set; }

    /// <summary>
    /// Whether or not the Panorama is deleted.
    /// </summary>
    public bool IsDeleted { get; set; }

    /// <summary>
    /// Whether or not the Panorama account is a trial account.
    /// </summary>
    public bool IsTrial { get; set; }

    /// <summary>
    /// Amount of views of the Panorama.
    /// </summary>
    public int ViewCount { get; set; }

    /// <summary>
    /// Date of last view of the Panorama as string.
    /// </summary>
    public string LastView { get; set; }
  }
}
