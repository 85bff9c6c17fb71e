namespace Eltador.SiteContext
{
    /// <summary>
    /// Site context configuration and data, each held as a single item embedded in the CAD
    /// document.
    /// </summary>
    public interface ISiteContextStorage
    {
        SingletonCadEmbeddedData<SiteContextConfiguration> SiteContextConfiguration { get; }

        SingletonCadEmbeddedData<SiteContextData> SiteContextData { get; }
    }
}
