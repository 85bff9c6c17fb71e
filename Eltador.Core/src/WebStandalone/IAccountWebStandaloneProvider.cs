using System;
using System.Threading.Tasks;
using Eltador.WebStandalone.Dto;

namespace Eltador.WebStandalone
{
    /// <summary>
    /// An online web standalone provider that synchronizes web standalone resources
    /// between the app and a remote service.
    /// </summary>
    public interface IAccountWebStandaloneProvider : IOnlineWebStandaloneProvider
    {
        /// <summary>
        /// Replaces the package sourceId with targetId and returns the resulting package details.
        /// </summary>
        Task<PackageDetails> ReplaceAsync(Guid sourceId, Guid targetId);
    }
}
