/*
 * Contract to show and hide the safe frame and report whether it is active.
 */
namespace Eltador.Screenshot
{
    public interface ISafeFrameManager
    {
        bool IsSafeFrameActive { get; }

        void ShowSafeFrame();

        void HideSafeFrame();
    }
}
