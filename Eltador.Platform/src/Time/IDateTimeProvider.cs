using System;

namespace Eltador.Time;

/// <summary>
/// Provides the current date and time as seen by the environment.
/// </summary>
public interface IDateTimeProvider
{
    /// <inheritdoc cref="DateTime.UtcNow"/>
    public DateTime UtcNow { get; }
}
