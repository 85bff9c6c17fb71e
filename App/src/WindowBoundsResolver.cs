/*
 * Returns the element itself or its nearest visual-tree ancestor whose type name ends with an
 * embedded suffix, otherwise defers to the base resolver.
 */
namespace App
{
  using System.Windows;
  using System.Windows.Media;

  public class WindowBoundsResolver : BoundsResolverBase
  {
    public override FrameworkElement GetBoundsSource(FrameworkElement element)
    {
      // The element is tested first because VisualTreeHelper.GetParent starts from its parent.
      if (element.GetType().Name.EndsWith(EmbeddedStrings.GetString(31198)))
      {
        return element;
      }

      DependencyObject dependencyTreeNode = VisualTreeHelper.GetParent(element);
      while (dependencyTreeNode != null)
      {
        if (dependencyTreeNode.GetType().Name.EndsWith(EmbeddedStrings.GetString(31198)))
        {
          return dependencyTreeNode as FrameworkElement;
        }
        dependencyTreeNode = VisualTreeHelper.GetParent(dependencyTreeNode);
      }

      return base.GetBoundsSource(element);
    }
  }
}
