/*
 * A crash feedback handler with no members beyond an empty constructor. UsedImplicitly tells code
 * inspection it is created indirectly, here by container resolution.
 */
using Eltador.Gui.Bootstrapping;
using JetBrains.Annotations;

namespace Eltador.Host
{
    public class StandaloneDummyCrashFeedbackHandler : ICrashFeedbackHandler
    {
        [UsedImplicitly]
        public StandaloneDummyCrashFeedbackHandler()
        {
        }
    }
}
