/*
 * Declares a ProgressChanged event with ProgressInfo payloads and reports the preview capability
 * as always disabled.
 */
namespace MaterialConversion
{
    public class PreviewCapability : SoundService
    {
        public event ChangeHandler2<ProgressInfo> ProgressChanged;

        public bool IsEnabled
        {
            get
            {
                return false;
            }
        }
    }
}
