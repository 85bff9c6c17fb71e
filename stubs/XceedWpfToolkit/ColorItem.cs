// Stand-in for Xceed.Wpf.Toolkit.ColorItem (Extended WPF Toolkit, not served on NuGet here): one colour of a ColorPicker's list.
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorItem
    {
        public ColorItem(Color? color, string name)
        {
            Color = color;
            Name = name;
        }

        public Color? Color { get; set; }

        public string Name { get; set; }
    }
}
