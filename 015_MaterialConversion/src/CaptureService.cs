/*
 * Sets capture and BIM-mode flags on the ViewerState reached through the injected observable
 * value; recording mode throws NotSupportedException.
 */
using System;
using System.Threading.Tasks;

namespace MaterialConversion
{
	public class CaptureService : ServiceBase

	{
		private readonly IObservableValue observableState;

		public CaptureService(IObservableValue observableState)
		{
			this.observableState = observableState;
		}

		public Task SetCapturingAsync(bool capturing)
		{
			// The flag is set inside the callback handed to Subscribe. The task returned below is
			// already complete, so callers do not wait for that callback.
			this.observableState.Subscribe((ViewerState state) =>
			{
				state.IsCapturing = capturing;
			});
			return Task.FromResult(0);
		}

		public Task SetRecordingModeAsync(bool recordingMode)
		{
			throw new NotSupportedException();
		}

		public Task SetBimModeAsync(bool bimModeActive)
		{
			this.observableState.Subscribe((ViewerState state) =>
			{
				state.IsBimModeActive = bimModeActive;
			});
			return Task.FromResult(0);
		}
	}
}
