namespace Eltador.ContentTooling.Common
{
    using System;
    
    /// <summary>
    /// Interface for asset meta information
    /// </summary>
    public interface IServerItem
    {
        /// <summary>
        /// Universally unique Id of the asset
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets the working title of an asset.
        /// </summary>
        string WorkingTitle { get; }
    }
}
