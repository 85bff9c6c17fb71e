/*
 * Exposes a Ticked event and a TimeSpan interval setter.
 */
using System;

namespace MaterialConversion {
    public interface ITimedNotifier {
        event EventHandler Ticked;
        void SetInterval(TimeSpan interval);
    }
}
