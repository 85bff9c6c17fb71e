/*
 * Displays a file path and leaves choosing or clearing the file to routed events. The template
 * supplies a Run named PART_FilepathInline, whose Text is bound to Filepath through
 * FilepathDisplayConverter. That binding is rebuilt whenever the template is applied or the
 * converter changes. SelectFileCommand and ClearFileCommand are handled at class level and become
 * the bubbling SelectFile and ClearFile events, which outside handlers answer. Filepath binds
 * two-way by default, and coercion turns blank text into null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Eltador.Core.Gui.Converters;

namespace Eltador.Core.Gui
{
    public class InputFilepath : Control, ICommandSource
    {
        /// <summary>
        /// Raised by SelectFileCommand. The control itself does nothing else, so obtaining a path
        /// is left to handlers of this event.
        /// </summary>
        public static readonly RoutedEvent SelectFileEvent = EventManager.RegisterRoutedEvent(
            "SelectFile",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(InputFilepath));

        /// <summary>
        /// Raised by ClearFileCommand. Marking it handled stops the default reset of Filepath to
        /// null.
        /// </summary>
        public static readonly RoutedEvent ClearFileEvent = EventManager.RegisterRoutedEvent(
            "ClearFile",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(InputFilepath));

        /// <summary>
        /// Changing this converter triggers ReapplyBindings, because a Binding's Converter cannot
        /// be replaced once that binding is in use.
        /// </summary>
        public static readonly DependencyProperty FilepathDisplayConverterProperty = DependencyProperty.Register(
            nameof(FilepathDisplayConverter),
            typeof(IValueConverter),
            typeof(InputFilepath),
            new PropertyMetadata(new FileNameFromPathConverter(), OnValueChangeBehaviorChanged));

        /// <summary>
        /// Two-way by default, so a bound source receives paths set or cleared here. CoerceFilepath
        /// normalizes every incoming value.
        /// </summary>
        public static readonly DependencyProperty FilepathProperty = DependencyProperty.Register(
            nameof(Filepath),
            typeof(string),
            typeof(InputFilepath),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null,
                                          CoerceFilepath));

        public static readonly DependencyProperty EnableFilepathTextWrappingProperty = DependencyProperty.Register(
            nameof(EnableFilepathTextWrapping),
            typeof(bool),
            typeof(InputFilepath),
            new PropertyMetadata(false));

        public static readonly DependencyProperty AllowClearProperty = DependencyProperty.Register(nameof(AllowClear),
            typeof(bool), typeof(InputFilepath), new PropertyMetadata(true));

        public static readonly DependencyProperty PromptContentProperty = DependencyProperty.Register(
            nameof(PromptContent),
            typeof(object),
            typeof(InputFilepath),
            new PropertyMetadata(default(object)));

        public static readonly DependencyProperty PromptContentTemplateProperty = DependencyProperty.Register(
            nameof(PromptContentTemplate),
            typeof(DataTemplate),
            typeof(InputFilepath),
            new PropertyMetadata(default(DataTemplate)));

        public static readonly DependencyProperty PreviewContentProperty = DependencyProperty.Register(
            nameof(PreviewContent),
            typeof(object),
            typeof(InputFilepath),
            new PropertyMetadata(default(object)));

        public static readonly DependencyProperty PreviewContentTemplateProperty = DependencyProperty.Register(
            nameof(PreviewContentTemplate),
            typeof(DataTemplate),
            typeof(InputFilepath),
            new PropertyMetadata(default(DataTemplate)));
        
        /// <summary>
        /// Command, CommandParameter and CommandTarget reuse ButtonBase's registrations to provide
        /// the ICommandSource members.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            ButtonBase.CommandProperty.AddOwner(typeof(InputFilepath));
        
        public static readonly DependencyProperty CommandParameterProperty =
            ButtonBase.CommandParameterProperty.AddOwner(typeof(InputFilepath));
        
        public static readonly DependencyProperty CommandTargetProperty =
            ButtonBase.CommandTargetProperty.AddOwner(typeof(InputFilepath));
        
        public static RoutedCommand SelectFileCommand { get; } = new RoutedCommand("SelectFile", typeof(InputFilepath));
        public static RoutedCommand ClearFileCommand { get; } = new RoutedCommand("ClearFile", typeof(InputFilepath));
        /// <summary>
        /// The templated Run. It is null before a template is applied, or when the template has no
        /// Run under FilepathInline.
        /// </summary>
        private Run _run;
        private const string FilepathInline = "PART_FilepathInline";

        static InputFilepath()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(InputFilepath),
                new FrameworkPropertyMetadata(typeof(InputFilepath)));
            
            // Class-level bindings make both commands work on every instance without per-instance
            // CommandBindings. Clearing also gets a CanExecute check.
            CommandManager.RegisterClassCommandBinding(typeof(InputFilepath),
                                                       new CommandBinding(SelectFileCommand, SelectFile_Executed));
            
            CommandManager.RegisterClassCommandBinding(typeof(InputFilepath),
                                                       new CommandBinding(ClearFileCommand, ClearFile_Executed,
                                                                          ClearFile_CanExecute));
        }

        /// <summary>
        /// These static Add/Remove helpers attach or detach handlers for the bubbling events on any
        /// UIElement, such as an ancestor that serves several controls.
        /// </summary>
        public static void AddSelectFileHandler(UIElement d, RoutedEventHandler handler)
        {
            d.AddHandler(SelectFileEvent, handler);
        }

        public static void RemoveSelectFileHandler(UIElement d, RoutedEventHandler handler)
        {
            d.RemoveHandler(SelectFileEvent, handler);
        }

        public static void AddClearFileHandler(UIElement d, RoutedEventHandler handler)
        {
            d.AddHandler(ClearFileEvent, handler);
        }

        public static void RemoveClearFileHandler(UIElement d, RoutedEventHandler handler)
        {
            d.RemoveHandler(ClearFileEvent, handler);
        }

        public IValueConverter FilepathDisplayConverter
        {
            get => (IValueConverter)GetValue(FilepathDisplayConverterProperty);
            set => SetValue(FilepathDisplayConverterProperty, value);
        }

        private static void OnValueChangeBehaviorChanged(
            DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            ((InputFilepath)dependencyObject).ReapplyBindings();
        }

        public string Filepath
        {
            get => (string)GetValue(FilepathProperty);
            set => SetValue(FilepathProperty, value);
        }

        /// <summary>
        /// Null, empty and whitespace-only text all become null. For example, "  " is stored as
        /// null, so the rest of the class only has to test for null.
        /// </summary>
        private static object CoerceFilepath(DependencyObject d, object baseValue)
        {
            return string.IsNullOrWhiteSpace((string)baseValue) ? null : baseValue;
        }

        public bool EnableFilepathTextWrapping { 
            get => (bool)GetValue(EnableFilepathTextWrappingProperty);
            set => SetValue(EnableFilepathTextWrappingProperty, value);
        }

        public bool AllowClear
        {
            get => (bool)GetValue(AllowClearProperty);
            set => SetValue(AllowClearProperty, value);
        }

        public object PromptContent
        {
            get => GetValue(PromptContentProperty);
            set => SetValue(PromptContentProperty, value);
        }

        public DataTemplate PromptContentTemplate
        {
            get => (DataTemplate)GetValue(PromptContentTemplateProperty);
            set => SetValue(PromptContentTemplateProperty, value);
        }

        public object PreviewContent
        {
            get => GetValue(PreviewContentProperty);
            set => SetValue(PreviewContentProperty, value);
        }

        public DataTemplate PreviewContentTemplate
        {
            get => (DataTemplate)GetValue(PreviewContentTemplateProperty);
            set => SetValue(PreviewContentTemplateProperty, value);
        }
        
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public IInputElement CommandTarget
        {
            get => (IInputElement)GetValue(CommandTargetProperty);
            set => SetValue(CommandTargetProperty, value);
        }
        
        public event RoutedEventHandler SelectFile
        {
            add => AddHandler(SelectFileEvent, value);
            remove => RemoveHandler(SelectFileEvent, value);
        }

        public event RoutedEventHandler ClearFile
        {
            add => AddHandler(ClearFileEvent, value);
            remove => RemoveHandler(ClearFileEvent, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The as-cast tolerates a missing or differently typed part by leaving _run null.
            _run = GetTemplateChild(FilepathInline) as Run;
            ReapplyBindings();
        }

        private void ReapplyBindings()
        {
            // Before a template is applied there is nothing to bind. OnApplyTemplate calls this
            // method again later.
            if (_run == null) return;

            // SetBinding replaces any earlier binding on Text, so repeated calls leave a single
            // binding that uses the current converter.
            _run.SetBinding(Run.TextProperty, new Binding
            {
                Source    = this,
                Path      = new PropertyPath(FilepathProperty),
                Converter = FilepathDisplayConverter,
            });
        }

        private static void SelectFile_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var args = new RoutedEventArgs(SelectFileEvent);
            ((InputFilepath)sender).RaiseEvent(args);
            // Copies the event's Handled flag onto the command arguments, rather than forcing it
            // to true as ClearFile_Executed does.
            e.Handled = args.Handled;
        }

        private static void ClearFile_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var instance = (InputFilepath)sender;
            var args  = new RoutedEventArgs(ClearFileEvent);
            instance.RaiseEvent(args);

            // Resetting to null is the default action, and it is skipped if any ClearFile handler
            // marked the event handled.
            if (args.Handled == false)
            {
                // SetCurrentValue leaves an existing binding on Filepath in place, so the null
                // flows back through a two-way binding instead of replacing that binding with a
                // local value.
                instance.SetCurrentValue(FilepathProperty, null);
            }

            // The command is marked handled whether or not a handler intervened.
            e.Handled = true;
        }

        private static void ClearFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var instance = (InputFilepath)sender;
            // Clearing is enabled only when it is allowed and a path is present. Because of
            // coercion, a whitespace-only path counts as absent.
            e.CanExecute = instance.AllowClear && instance.Filepath != null;
        }
    }
}
