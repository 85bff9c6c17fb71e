/*
 * Base for UI commands. It holds observable display and availability properties that only
 * subclasses may set, each raising change notification through SetProperty. Unity injects the
 * container and the host-blocked state. Changes on that state call the virtual SetAvailability,
 * which does nothing here and is overridden by subclasses to recompute their state.
 */
using System;
using System.ComponentModel;
using Eltador.Gui;
using Unity;

namespace Eltador.Commands
{
  public abstract class Command<T> : ObservableObject, ICommand where T : ICommandExecutor
  {
    private IHostBlockedState _hostBlockedState;
    private string _helpText;
    private string _fixedHelpText;
    private string _title;
    private string _iconName;
    private bool _isEnabled = true;
    private bool _isChecked;
    private bool _isVisibleInToolbar = true;

    protected string FeatureDisabled => $"{Localization.Commands.Shared_FeatureNotIncluded_Title}\n";
    protected bool IsHostBlocked => HostBlockedState?.IsBlocked ?? false;

    [Dependency]
    public IUnityContainer Container { get; set; }

    [Dependency]
    public IHostBlockedState HostBlockedState
    {
      get => _hostBlockedState;
      set
      {
        if (_hostBlockedState != null)
        {
          // Only one assignment is accepted and a second one throws, so the PropertyChanged
          // subscription below is never added twice or left on an earlier instance.
          throw new InvalidOperationException();
        }
        _hostBlockedState = value;
        _hostBlockedState.PropertyChanged += SetAvailability;
      }
    }

    public string Title
    {
      get => _title;
      protected set => SetProperty(ref _title, value);
    }

    public string HelpText
    {
      get => _helpText;
      protected set => SetProperty(ref _helpText, value);
    }

    public string FixedHelpText
    {
      get => _fixedHelpText;
      protected set => SetProperty(ref _fixedHelpText, value);
    }

    public string IconName
    {
      get => _iconName;
      protected set => SetProperty(ref _iconName, value);
    }

    public bool IsEnabled
    {
      get => _isEnabled;
      protected set => SetProperty(ref _isEnabled, value);
    }

    public bool IsChecked
    {
      get => _isChecked;
      protected set => SetProperty(ref _isChecked, value);
    }

    public bool IsVisibleInToolbar
    {
      get => _isVisibleInToolbar;
      protected set => SetProperty(ref _isVisibleInToolbar, value);
    }

    public virtual void Execute()
    {
      // An executor of type T is resolved from the container on each call. The observer is
      // notified only if Execute returned without throwing.
      Container.Resolve<T>().Execute();
      CommandObserver.OnCommandExecuted(this);
    }

    /// <summary>
    /// Default constructor used by Unity
    /// </summary>
    protected Command()
    {
    }

    protected virtual void SetAvailability(object sender, EventArgs args) {}
  }
}
