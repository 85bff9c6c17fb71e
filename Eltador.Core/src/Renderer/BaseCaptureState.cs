/*
 * Exposes one capture mode of a shared capture state object. IsRunning is true when the shared
 * state equals this mode, Start and Stop occupy and release that mode, and the shared object's
 * State and IsAvailable changes are re-raised as IsRunning and IsAvailable.
 */
using JetBrains.Annotations;

namespace Eltador.Renderer;

public abstract class BaseCaptureState : ObservableObject, ICaptureState
{
	private readonly IApiCaptureState _apiCaptureState;

	private readonly CaptureStates _state;

	public bool IsAvailable => _apiCaptureState.IsAvailable;

	public bool IsRunning => _apiCaptureState.State == _state;

	[UsedImplicitly]
	protected BaseCaptureState(IApiCaptureState apiCaptureState, CaptureStates state)
	{
		_apiCaptureState = apiCaptureState;
		_state = state;
		_apiCaptureState.PropertyChanged += delegate(object _, System.ComponentModel.PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case "State":
					RaisePropertyChanged("IsRunning");
					break;
				case "IsAvailable":
					RaisePropertyChanged("IsAvailable");
					break;
			}
		};
	}

	public void Start()
	{
		_apiCaptureState.Occupy(_state);
	}

	public void Stop()
	{
		_apiCaptureState.Release(_state);
	}
}
