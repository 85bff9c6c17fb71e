using Eltador.WebServices.DTOs;

namespace LicenseClient
{
    /// <summary>
    /// Interface for systems which require access to the accounts this software instance has available for service requests.
    /// </summary>
    public interface IAppSettings : IServiceBase
    {
        /// <summary>
        /// Asset management service account information.
        /// </summary>
        ClientSettings SettingValueOne { get; }

        /// <summary>
        /// Community service account information.
        /// </summary>
        ClientSettings SettingValueTwo { get; }

        /// <summary>
        /// Feedback service account information.
        /// </summary>
        ClientSettings SettingValueThree { get; }

        /// <summary>
        /// Forum service account information.
        /// </summary>
        ClientSettings SettingValueFour { get; }

        /// <summary>
        /// Identity service account information.
        /// </summary>
        ClientSettings SettingValueFive { get; }

        /// <summary>
        /// Ticketing service account information.
        /// </summary>
        ClientSettings SettingValueSix { get; }

        /// <summary>
        /// License service account information.
        /// </summary>
        ClientSettings SettingValueSeven { get; }

        /// <summary>
        /// Terms of use service account information.
        /// </summary>
        ClientSettings SettingValueEight { get; }

        /// <summary>
        /// Update notifications service account information.
        /// </summary>
        ClientSettings SettingValueNine { get; }

        /// <summary>
        /// Urls service account information.
        /// </summary>
        ClientSettings SettingValueTen { get; }

        /// <summary>
        /// User packages service account information.
        /// </summary>
        ClientSettings SettingValueEleven { get; }

        /// <summary>
        /// Versions service account information.
        /// </summary>
        ClientSettings SettingValueTwelve { get; }
 
        /// <summary>
        /// Web standalone login service account information.
        /// </summary>
        ClientSettings SettingValueThirteen { get; }

    }
}
