// Stand-in for the Revit API (Autodesk.Revit.UI ribbon), the host program's own library: panels keep the items added
// to them in a list; a push button keeps the assembly and class of its command so the host can run it; images are kept as plain objects (the host's
// WPF image sources); only the members the Eltador Revit plug-in calls, holding plain state so the plug-in can run without Revit.
namespace Autodesk.Revit.UI
{
    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();

        public RibbonPanel(string name) { Name = name; Title = name; }

        public string Name { get; }
        public string Title { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            var item = itemData.CreateItem();
            _items.Add(item);
            return item;
        }

        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2) => new List<RibbonItem> { AddItem(item1), AddItem(item2) };

        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2, RibbonItemData item3) =>
            new List<RibbonItem> { AddItem(item1), AddItem(item2), AddItem(item3) };

        public IList<RibbonItem> GetItems() => _items.ToList();
    }

    public abstract class RibbonItem
    {
        private ContextualHelp _help;

        protected RibbonItem(string name) { Name = name; }

        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;

        public void SetContextualHelp(ContextualHelp help) => _help = help;
        public ContextualHelp GetContextualHelp() => _help;
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }

        public string Name { get; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }

        internal abstract RibbonItem CreateItem();
    }

    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name) { Text = text; }

        public string Text { get; set; }
        public object Image { get; set; }
        public object LargeImage { get; set; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName; ClassName = className;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }

        internal override RibbonItem CreateItem() => new PushButton(this);
    }

    public class SplitButtonData : ButtonData
    {
        public SplitButtonData(string name, string text) : base(name, text) { }

        internal override RibbonItem CreateItem() => new SplitButton(this);
    }

    public class ComboBoxData : RibbonItemData
    {
        public ComboBoxData(string name) : base(name) { }

        /// <summary>
        /// The combo box gets only the name; the data's ToolTip and LongDescription are dropped,
        /// while Revit carries them over to the item.
        /// </summary>
        internal override RibbonItem CreateItem() => new ComboBox(Name);
    }

    public class ComboBoxMemberData : ButtonData
    {
        public ComboBoxMemberData(string name, string text) : base(name, text) { }

        internal override RibbonItem CreateItem() => new ComboBoxMember(this);
    }

    public abstract class RibbonButton : RibbonItem
    {
        protected RibbonButton(ButtonData data) : base(data.Name)
        {
            ItemText = data.Text; ToolTip = data.ToolTip; LongDescription = data.LongDescription; Image = data.Image; LargeImage = data.LargeImage;
        }

        public object Image { get; set; }
        public object LargeImage { get; set; }
    }

    public class PushButton : RibbonButton
    {
        public PushButton(ButtonData data) : base(data)
        {
            if (data is PushButtonData push)
            {
                AssemblyName = push.AssemblyName; ClassName = push.ClassName; AvailabilityClassName = push.AvailabilityClassName;
            }
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
    }

    /// <summary>A drop-down of push buttons; the host runs the current one (the last added, until one is picked).</summary>
    public class SplitButton : PushButton
    {
        private readonly List<PushButton> _buttons = new List<PushButton>();

        public SplitButton(SplitButtonData data) : base(data) { }

        public PushButton CurrentButton { get; set; }

        public PushButton AddPushButton(PushButtonData data)
        {
            var button = new PushButton(data);
            _buttons.Add(button);
            CurrentButton ??= button;
            return button;
        }

        public IList<PushButton> GetItems() => _buttons.ToList();
    }

    public class ComboBox : RibbonItem
    {
        private readonly List<ComboBoxMember> _members = new List<ComboBoxMember>();

        public ComboBox(string name) : base(name) { }

        public ComboBoxMember Current { get; set; }

        public event EventHandler<Events.ComboBoxDropDownOpenedEventArgs> DropDownOpened;

        public ComboBoxMember AddItem(ComboBoxMemberData data)
        {
            var member = new ComboBoxMember(data);
            _members.Add(member);
            Current ??= member;
            return member;
        }

        public IList<ComboBoxMember> GetItems() => _members.ToList();

        /// <summary>The user opens the drop-down (the host's part).</summary>
        public void OpenDropDown() => DropDownOpened?.Invoke(this, new Events.ComboBoxDropDownOpenedEventArgs());
    }

    public class ComboBoxMember : RibbonButton
    {
        public ComboBoxMember(ComboBoxMemberData data) : base(data) { }
    }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath) { HelpType = helpType; HelpPath = helpPath; }
        public ContextualHelpType HelpType { get; }
        public string HelpPath { get; }
    }

    public enum ContextualHelpType
    {
        None,
        Url,
        ChmFile,
        ContextId
    }
}
