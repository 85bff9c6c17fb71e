namespace Eltador.Renderer;

/// <summary>
/// The one capture that holds the renderer's capture API at a time. A capture occupies it while
/// it is free (or already its own) and gives it back when done.
/// </summary>
public class ApiCaptureState : ObservableObject, IApiCaptureState
{
	private CaptureStates _state = CaptureStates.NotCapturing;

	public bool IsAvailable => _state == CaptureStates.NotCapturing;

	public CaptureStates State
	{
		get => _state;
		set
		{
			if (SetProperty(ref _state, value))
			{
				RaisePropertyChanged(nameof(StateName));
				RaisePropertyChanged(nameof(IsAvailable));
			}
		}
	}

	public string StateName => _state.ToString();

	/// <summary>
	/// Throws CaptureStateCouldNotOccupyException, naming the running capture, while another
	/// capture holds the API.
	/// </summary>
	public void Occupy(CaptureStates state)
	{
		if (_state != CaptureStates.NotCapturing && _state != state)
		{
			throw new CaptureStateCouldNotOccupyException(StateName);
		}

		State = state;
	}

	/// <summary>
	/// Frees the API held by the given capture. Releasing a free API does nothing; releasing one
	/// that another capture holds throws CaptureStateCouldNotReleaseException.
	/// </summary>
	public void Release(CaptureStates state)
	{
		if (_state == CaptureStates.NotCapturing)
		{
			return;
		}

		if (_state != state)
		{
			throw new CaptureStateCouldNotReleaseException(state.ToString());
		}

		State = CaptureStates.NotCapturing;
	}
}
