/*
 * Enables the command only while the injected capture state reports IsAvailable. Assigning a new
 * state moves the IsAvailable subscription from the old state to the new one and re-evaluates at
 * once. A null state leaves the command disabled.
 */
using System;
using System.ComponentModel;
using Eltador.Renderer;
using Unity;

namespace Eltador.Commands
{
  public abstract class CaptureStateDependentCommand<T> : Command<T> where T : ICommandExecutor
  {
    private IApiCaptureState _captureState;

    [Dependency]
    public IApiCaptureState CaptureState
    {
      get => _captureState;
      set
      {
        if (_captureState != null)
        {
          PropertyChangedEventManager.RemoveHandler(_captureState, SetAvailability, nameof(_captureState.IsAvailable));
        }
        _captureState = value;
        SetAvailability(this, EventArgs.Empty);
        if (_captureState != null)
        {
          PropertyChangedEventManager.AddHandler(_captureState, SetAvailability, nameof(_captureState.IsAvailable));
        }
      }
    }


    protected override void SetAvailability(object sender, EventArgs args)
    {
      IsEnabled = _captureState?.IsAvailable ?? false;
    }
  }
}
