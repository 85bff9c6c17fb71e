using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using Eltador.Bim;
using Eltador.Gui.Bim;
using Xunit;

namespace Eltador.Common.Gui.Desktop.Tests;

/// <summary>
/// The BIM element tree: a press on the selected item activates it again (the renderer shows its elements),
/// while a press on a child of the selected group, which passes the group's item on its way down, does not.
/// </summary>
public class BimTests(GuiHost host)
{
    [Fact]
    public void APressOnAChildOfTheSelectedGroupDoesNotActivateTheGroup()
    {
        var wall = new BimElementItemViewModel("Wall 1", new BimElementId(1));
        var walls = new BimElementGroupViewModel("Walls", new List<HierarchicalBimItemViewModel> { wall });
        var viewModel = host.Resolve<BimGeometryListViewModel>();
        var activated = new List<string[]>();
        host.Ui.Invoke(() =>
        {
            // The group's item holding the child's item, each with its header, laid out, and the list's handler of a
            // press on an item, as the list's item style attaches it to every item.
            var list = new BimGeometryList { DataContext = viewModel };
            var onPress = (MouseButtonEventHandler)Delegate.CreateDelegate(typeof(MouseButtonEventHandler), list,
                typeof(BimGeometryList).GetMethod("TreeViewItem_PreviewMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)!);
            var wallHeader = new TextBlock { Text = wall.Name };
            var wallItem = new TreeViewItem { DataContext = wall, Header = wallHeader };
            var wallsHeader = new TextBlock { Text = walls.Name };
            var wallsItem = new TreeViewItem { DataContext = walls, Header = wallsHeader, Items = { wallItem }, IsExpanded = true };
            wallItem.AddHandler(UIElement.PreviewMouseDownEvent, onPress);
            wallsItem.AddHandler(UIElement.PreviewMouseDownEvent, onPress);
            wallsItem.Measure(new Size(300, 200));
            wallsItem.Arrange(new Rect(0, 0, 300, 200));
            viewModel.SelectedBimElement = walls;
            viewModel.ElementActivated += (_, e) => activated.Add(e.BimElements.Select(b => b.Name).ToArray());

            Press(wallHeader);
            Assert.Empty(activated);

            Press(wallsHeader);
            Assert.Equal(["Wall 1"], Assert.Single(activated));
        });
    }

    /// <summary>
    /// The preview of a left press on the element, tunnelling from the root of its tree down to it, as the mouse raises it.
    /// </summary>
    private static void Press(UIElement element) =>
        element.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Left)
        {
            RoutedEvent = UIElement.PreviewMouseDownEvent
        });
}
