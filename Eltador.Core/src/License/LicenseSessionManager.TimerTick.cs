namespace Eltador.License
{
    public sealed partial class LicenseSessionManager
    {
        /// <summary>
        /// Heartbeat of the timer; errors are logged, as nobody awaits a timer callback.
        /// </summary>
        private async void Timer_OnTick(object state)
        {
            try
            {
                await ContinueSessionAsync();
            }
            catch (System.Exception ex)
            {
                _logger.LogException(ex);
            }
        }
    }
}
