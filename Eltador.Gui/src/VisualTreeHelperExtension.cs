/*
 * Searches the WPF visual tree from an element: depth-first downward for the first descendant of a
 * type or with a given name, or upward for the nearest ancestor of a type. Each step queries
 * VisualTreeHelper live, so results reflect the tree at call time.
 */
using System.Windows;
using System.Windows.Media;

namespace Eltador.Gui
{
    public static class VisualTreeHelperExtension
    {
        public static bool TryFindChild<T>(this DependencyObject element, out T resultElement)
            where T : DependencyObject
        {
            // Pre-order depth-first: each child is tested before its own subtree, and the whole
            // subtree of child i is searched before child i+1, so a match under the first child
            // wins over a matching second child.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);

                if (child is T castedChild)
                {
                    resultElement = castedChild;
                    return true;
                }

                if (TryFindChild(child, out resultElement))
                {
                    return true;
                }
            }

            resultElement = null;
            return false;
        }

        public static bool TryFindAncestor<T>(this DependencyObject element, out T resultElement)
            where T : DependencyObject
        {
            // The starting element itself is never tested, because it is replaced by its parent
            // before the type check; the loop ends once GetParent returns null at the root.
            while (element != null)
            {
                element = VisualTreeHelper.GetParent(element);

                if (element is T castedParent)
                {
                    resultElement = castedParent;
                    return true;
                }
            }

            resultElement = null;
            return false;
        }

        public static T FindVisualChildByName<T>(this DependencyObject parent, string name)
            where T : DependencyObject
        {
            var childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // Reading Name through GetValue lets any DependencyObject be compared, not only
                // FrameworkElement instances.
                if ((child.GetValue(FrameworkElement.NameProperty) as string) == name)
                {
                    return child as T;
                }

                var match = child.FindVisualChildByName<T>(name);
                if (match != null)
                    return match;
            }

            return null;
        }
    }
}
