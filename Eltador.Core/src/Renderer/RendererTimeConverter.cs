/*
 * Wraps any hour value, including negative ones, into the range 0 to 24 and returns it as a
 * TimeSpan.
 */
using System;

namespace Eltador.Renderer
{
    public static class RendererTimeConverter
    {
        public static TimeSpan ConvertFromHour(float hour)
        {
            hour = hour % 24;
            // The C# remainder keeps the dividend's sign, so -1 stays -1 above and becomes 23
            // here; 25 becomes 1.
            if (hour < 0)
            {
                hour = 24 + hour;
            }

            return TimeSpan.FromHours(hour);
        }
    }
}
