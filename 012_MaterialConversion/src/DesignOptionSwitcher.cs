using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace MaterialConversion
{
  /// <summary>
  /// Determines which elements appear or disappear when the design option of a view changes.
  /// </summary>
  public class DesignOptionSwitcher
  {
    private readonly Logger Logger_;

    /// <summary>
    /// Initializes a new instance of the <see cref="DesignOptionSwitcher"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    public DesignOptionSwitcher(Logger logger)
    {
      this.Logger_ = logger;
    }

    /// <summary>
    /// Gets the element changes caused by switching from one design option to another.
    /// </summary>
    /// <param name="view">The view.</param>
    /// <param name="oldOption">The previous design option.</param>
    /// <param name="newOption">The new design option.</param>
    /// <param name="allOptions">All design options of the set.</param>
    /// <returns>The added and deleted element ids.</returns>
    public ElementChangeSet GetDesignOptionChanges(View3D view, DesignOption oldOption, DesignOption newOption, IList<DesignOption> allOptions)
    {
      ElementChangeSet changes = new ElementChangeSet();

      // Switching from no option to the primary one changes nothing, since primary elements
      // already show in the main model view.
      if (oldOption == null && newOption != null && newOption.IsPrimary)
      {
        Log2.Info(this.Logger_, StringResources.ReadString(3286) + newOption.Name + StringResources.ReadString(1156));
        return changes;
      }

      // Likewise, leaving the primary option for the main model changes nothing.
      if (newOption == null && oldOption != null && oldOption.IsPrimary)
      {
        Log2.Info(this.Logger_, StringResources.ReadString(3391) + oldOption.Name + StringResources.ReadString(3468));
        return changes;
      }

      // Reached only with a non-null newOption; if both options are null, newOption.IsPrimary
      // throws NullReferenceException.
      if (oldOption == null && !newOption.IsPrimary)
      {
        Log2.Info(this.Logger_, StringResources.ReadString(3501) + newOption.Name + StringResources.ReadString(1156));
        ICollection<ElementId> addedIds = CollectElementsInOption(view, newOption.Id).ToElementIds();
        changes.AddedElementIds.UnionWith(addedIds);
        // The primary option's elements are replaced by the chosen one's; only the first primary
        // option found is used.
        foreach (DesignOption option in allOptions)
        {
          if (option.Id != newOption.Id && option.IsPrimary)
          {
            changes.DeletedElementIds.UnionWith(CollectElementsInOption(view, option.Id).ToElementIds());
            break;
          }
        }
        return changes;
      }

      // Leaving a secondary option for the main model restores the primary option's elements.
      if (newOption == null && !oldOption.IsPrimary)
      {
        Log2.Info(this.Logger_, StringResources.ReadString(3616) + oldOption.Name + StringResources.ReadString(3468));
        ICollection<ElementId> deletedIds = CollectElementsInOption(view, oldOption.Id).ToElementIds();
        changes.DeletedElementIds.UnionWith(deletedIds);
        foreach (DesignOption option in allOptions)
        {
          if (option.Id != oldOption.Id && option.IsPrimary)
          {
            // Leaving a secondary option brings back the primary option's elements.
            changes.AddedElementIds.UnionWith(CollectElementsInOption(view, option.Id).ToElementIds());
            break;
          }
        }
      }

      // Switching between two options replaces the old option's elements with the new one's.
      if (oldOption != null && newOption != null && oldOption.Id != newOption.Id)
      {
        changes.DeletedElementIds.UnionWith(CollectElementsInOption(view, oldOption.Id).ToElementIds());
        changes.AddedElementIds.UnionWith(CollectElementsInOption(view, newOption.Id).ToElementIds());
      }

      return changes;
    }

    private static FilteredElementCollector CollectElementsInOption(View3D view, ElementId optionId)
    {
      // The view is used only for its document, so elements are collected model-wide rather than
      // by visibility in the view.
      return new FilteredElementCollector(view.Document).WherePasses(new ElementDesignOptionFilter(optionId));
    }
  }
}
