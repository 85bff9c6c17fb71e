using System.Collections.Generic;

namespace Eltador.SystemInformation;

/// <summary>
/// Provides information about the current computer system.
/// </summary>
public interface ISystemInformationProvider
{
    /// <summary>
    /// Gets information about available video controllers.
    /// </summary>
    IEnumerable<VideoControllerInformation> GetVideoControllers();

    /// <summary>
    /// Gets information about available processors.
    /// </summary>
    IEnumerable<ProcessorInformation> GetProcessors();

    /// <summary>
    /// Gets operating system information.
    /// </summary>
    OperatingSystemInformation GetOperatingSystemInformation();
}
