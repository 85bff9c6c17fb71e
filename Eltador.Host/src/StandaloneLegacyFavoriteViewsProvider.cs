/*
 * Satisfies the legacy favorite-views provider contract without supporting it: both operations
 * throw NotSupportedException.
 */
namespace Eltador.Host
{
    using System;
    using System.Threading.Tasks;
    using Eltador.Cad.Abstractions;

    public class StandaloneLegacyFavoriteViewsProvider : ILegacyFavoriteViewsProvider
    {
        public StandaloneLegacyFavoriteViewsProvider()
        {
        }

        /// <summary>
        /// Because the method is not async, the exception is thrown at call time rather than
        /// carried in a faulted task.
        /// </summary>
        public Task<string[]> GetAllLegacyFavoriteViewNamesAsync(ICadDocument document) => throw new NotSupportedException();

        public Task RemoveLegacyFavoriteViewsDataAsync(ICadDocument document) => throw new NotSupportedException();
    }
}
