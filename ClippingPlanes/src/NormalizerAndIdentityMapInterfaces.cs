/*
 * Declares contracts for in-place text normalization, GUID resolution with loadable
 * GUID-to-GUID-array mappings, and normalizer lookup by name.
 */
namespace ClippingPlanes
{
    public interface ITextNormalizer
    {
        /// <summary>
        /// The ref parameter lets an implementation replace the caller's string; the returned flag
        /// reports the outcome.
        /// </summary>
        bool TryNormalize(ref string text);
    }

    public interface IIdentityMap : IService
    {        System.Guid ResolveId(System.Guid id);        void LoadMappings(System.Collections.Generic.Dictionary<System.Guid, System.Guid[]> mappings);
    }

    public interface INormalizerProvider
    {
        ITextNormalizer GetNormalizer(string name);
    }
}
