/*
 * Contract for a safe frame session that can be completed and queried.
 */
namespace Eltador.Screenshot
{
    public interface ISafeFrameSession
    {
        bool IsCompleted { get; }

        void Complete();
    }
}
