/*
 * Works out which elements come into or leave a 3D view's document when the design option changes
 * between none and a specific option, and returns them as added and deleted element id sets.
 * Switching to or from a primary option gives an empty result. Switching to or from a non-primary
 * option swaps that option's elements against those of the first primary option found in the
 * supplied list. Any other pair falls through and returns empty, such as both options set or both
 * null.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace App
{
    internal class DesignOptionChangeCalculator
    {
        public DesignOptionChangeCalculator()
        {
        }

        private static readonly ILogger2 logger =
            LoggerProvider.GetLogger<DesignOptionChangeCalculator>();

        private static ILogger2 Logger
        {
            get
            {
                return logger;
            }
        }

        /// <summary>
        /// Only one side may be null for a change to be reported. For example, going from null to
        /// non-primary option B, with primary option A in allOptions, puts B's elements in
        /// AddedElementIds and A's elements in DeletedElementIds.
        /// </summary>
        public static ElementChangeTracker CalculateChanges(
            Autodesk.Revit.DB.View3D view,
            Autodesk.Revit.DB.DesignOption previousOption,
            Autodesk.Revit.DB.DesignOption currentOption, 
            System.Collections.Generic.IList<Autodesk.Revit.DB.DesignOption> allOptions)
        {
            var changes =
                new ElementChangeTracker();

            // Going from no option to a primary option is logged and reported as no change.
            if (previousOption == null
            && currentOption != null
            && currentOption.IsPrimary)
            {
                LogWriter.Info(
                    Logger, EmbeddedStrings.GetString(4268) +
                    currentOption.Name +
                    EmbeddedStrings.GetString(4373));
                return changes;
            }

            if (currentOption == null
            && previousOption != null
            && previousOption.IsPrimary)
            {
                LogWriter.Info(
                    Logger, EmbeddedStrings.GetString(4376) + 
                    previousOption.Name + 
                    EmbeddedStrings.GetString(4453));
                return changes;
            }

            if (previousOption == null
            && currentOption != null
            && !currentOption.IsPrimary)
            {
                LogWriter.Info(
                    Logger, EmbeddedStrings.GetString(4486) + 
                    currentOption.Name + 
                    EmbeddedStrings.GetString(4373));

                var optionElements =
                    CollectDesignOptionElements(view, 
                        currentOption.Id);

                changes.AddedElementIds.UnionWith(
                    optionElements.ToElementIds());

                foreach (var option in allOptions)
                {
                    // This skips the current option and every non-primary option, and the break
                    // below stops after the first match, so at most one primary option
                    // contributes.
                    if (option.Id == currentOption.Id
                    || !option.IsPrimary)
                    {
                        continue;
                    }

                    changes.DeletedElementIds.UnionWith(
                        CollectDesignOptionElements(view, 
                            option.Id).ToElementIds());
                    break;
                }

                return changes;
            }

            if (currentOption == null
            && previousOption != null
            && !previousOption.IsPrimary)
            {
                LogWriter.Info(
                    Logger, EmbeddedStrings.GetString(4601) +
                    previousOption.Name + 
                    EmbeddedStrings.GetString(4453));

                // This mirrors the branch above: the option being left is deleted and the first
                // primary option is added back.
                var optionElements =
                    CollectDesignOptionElements(view, previousOption.Id);

                changes.DeletedElementIds.UnionWith(
                    optionElements.ToElementIds());

                foreach (var option in allOptions)
                {
                    if (option.Id == previousOption.Id
                    || !option.IsPrimary)
                    {
                        continue;
                    }

                    changes.AddedElementIds.UnionWith(
                        CollectDesignOptionElements(view, 
                            option.Id).ToElementIds());
                    break;
                }
            }

            // Also reached when both options are null or both are set, and the tracker is then
            // still empty.
            return changes;
        }

        /// <summary>
        /// Only the view's document is used, so the collector matches every element of the option
        /// in the whole document, not only those visible in the view. It is returned unevaluated,
        /// and callers turn it into ids.
        /// </summary>
        private static Autodesk.Revit.DB.FilteredElementCollector CollectDesignOptionElements(
            Autodesk.Revit.DB.View3D view, Autodesk.Revit.DB.ElementId designOptionId)
        {
            return new FilteredElementCollector(
                view.Document).WherePasses(
                    new ElementDesignOptionFilter(designOptionId));
        }
    }
}
