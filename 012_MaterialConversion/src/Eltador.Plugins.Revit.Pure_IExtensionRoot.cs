using System;

// ReSharper disable once CheckNamespace
namespace MaterialConversion
{
    /// <summary>
    ///     Interface of the hosting application.
    /// </summary>
    public interface IApplicationHost
    {
        /// <summary>
        ///     Event being triggered when the application has finished starting up.
        /// </summary>
        event EventHandler StartupCompleted;

        /// <summary>
        ///     Returns the family names.
        /// </summary>
        /// <returns>
        ///    A list of family names.
        /// </returns>
        string[] GetFamilyNames();
    }
}
