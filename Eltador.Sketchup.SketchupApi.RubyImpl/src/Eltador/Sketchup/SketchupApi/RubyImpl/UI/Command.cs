/*
 * Creates a Ruby UI::Command whose block raises the Executed event and whose validation proc
 * raises CheckAvailability to decide the menu state. The constructor has to create the Ruby
 * command before it registers the validation proc, because that proc is attached to Value. Both
 * block delegates are kept in fields so they live as long as this object, and handler exceptions
 * are caught inside both blocks.
 */
using System;
using Eltador.Ruby;
using static Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.UI;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.UI
{
    internal class Command : RubyInstance, ICommand
    {
        private static RubyValue CommandClass { get; }

        private readonly RubyApi.RubyBlockFunc _executeFunc;
        private readonly RubyApi.RubyBlockFunc _availabilityFunc;

        private const int MF_CHECKED = 8;
        private const int MF_ENABLED = 0;
        private const int MF_GRAYED = 1;

        static Command() => CommandClass = RubyApi.Do.rb_const_get(RubyApi.Do.rb_const_get(RubyApi.Object, "UI"), "Command");

        public Command(string menuText) : base(RubyValue.Nil)
        {
            _executeFunc = (arg, data, parameters, values) =>
            {
                try
                {
                    Executed?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    // The exception goes to RecoverFromException, and its result becomes the
                    // block's return value in place of nil.
                    return RubyApi.RecoverFromException(e);
                }

                return RubyValue.Nil;
            };

            // Value is nil from the base constructor until it is set here, before
            // set_validation_proc is called on it.
            Value = RubyApi.Do.rb_block_call(CommandClass, "new", 1,
                new[] {(RubyValue) menuText},
                _executeFunc);

            _availabilityFunc = (arg, data, parameters, values) =>
            {
                // Starts enabled, so with no handler attached the command is enabled and
                // unchecked.
                var availabilityArgs = new CommandAvailabilityEventArgs {IsEnabled = true};

                try
                {
                    CheckAvailability?.Invoke(this, availabilityArgs);
                }
                catch (Exception exception)
                {
                    // A failure is only logged; whatever state the handlers had already set on the
                    // arguments is still returned.
                    RubyApi.LogException(exception);
                }

                // IsChecked takes priority over IsEnabled: checked gives 8, otherwise enabled
                // gives 0 and disabled gives 1, so IsChecked false with IsEnabled false yields 1.
                return (RubyValue) (availabilityArgs.IsChecked ? MF_CHECKED : availabilityArgs.IsEnabled ? MF_ENABLED : MF_GRAYED);
            };

            RubyApi.Do.rb_block_call(Value, "set_validation_proc", 0, null, _availabilityFunc);
        }

        public event EventHandler Executed;
        public event EventHandler<CommandAvailabilityEventArgs> CheckAvailability;

        public string MenuText
        {
            get => (string) RubyApi.rb_funcallv(RubyApi.Do, Value, "menu_text");
            set => RubyApi.rb_funcallv(RubyApi.Do, Value, "menu_text=", (RubyValue) value);
        }

        public string StatusBarText
        {
            get => (string) RubyApi.rb_funcallv(RubyApi.Do, Value, "status_bar_text");
            set => RubyApi.rb_funcallv(RubyApi.Do, Value, "status_bar_text=", (RubyValue) value);
        }

        public string ToolTip
        {
            get => (string) RubyApi.rb_funcallv(RubyApi.Do, Value, "tooltip");
            set => RubyApi.rb_funcallv(RubyApi.Do, Value, "tooltip=", (RubyValue) value);
        }

        public string SmallIconPath
        {
            get => (string) RubyApi.rb_funcallv(RubyApi.Do, Value, "small_icon");
            set => RubyApi.rb_funcallv(RubyApi.Do, Value, "small_icon=", (RubyValue) value);
        }

        public string LargeIconPath
        {
            get => (string) RubyApi.rb_funcallv(RubyApi.Do, Value, "large_icon");
            set => RubyApi.rb_funcallv(RubyApi.Do, Value, "large_icon=", (RubyValue) value);
        }
    }
}
