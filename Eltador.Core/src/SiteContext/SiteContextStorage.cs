/*
 * Sets up the two embedded data containers that hold a document's site context: the configuration
 * and the data. Both come from the given ICadEmbeddedData, and each is wrapped as a
 * SingletonCadEmbeddedData together with the shared logger.
 */
using System;
using Eltador.Cad.EmbeddedData;

namespace Eltador.SiteContext
{
    /// <summary>
    /// The site context configuration and data of a document, each held in its own embedded data
    /// container.
    /// </summary>
    public class SiteContextStorage : ISiteContextStorage
    {
        /// <summary>
        /// Each container has its own fixed Guid. The configuration and the data are always wrapped
        /// under different ids.
        /// </summary>
        private static readonly Guid ConfigurationGuid = new Guid("{6C1B2E5A-0F3D-4B8E-9A47-2D5E8C9F1A30}");

        private static readonly Guid DataGuid = new Guid("{B7A4D913-5E2C-4F60-8D1B-7C3A9E6F2B54}");

        public SingletonCadEmbeddedData<SiteContextConfiguration> SiteContextConfiguration { get; }

        public SingletonCadEmbeddedData<SiteContextData> SiteContextData { get; }

        public SiteContextStorage(ICadEmbeddedData cadEmbeddedData, ILogger logger)
        {
            // Both containers are created once, in the constructor, and the get-only properties
            // keep them for the storage's lifetime.
            SiteContextConfiguration = new SingletonCadEmbeddedData<SiteContextConfiguration>(cadEmbeddedData.SiteContextConfiguration, ConfigurationGuid, logger);
            SiteContextData = new SingletonCadEmbeddedData<SiteContextData>(cadEmbeddedData.SiteContextData, DataGuid, logger);
        }
    }
}
