using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.Revit.Plugin.RenderingSync
{
	public class DesignOptionsDifferenceCalculator
	{
		private readonly ILogger _logger;

		public DesignOptionsDifferenceCalculator(ILogger logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Builds the added and deleted element sets for switching between Main Model and a design
		/// option; null means Main Model.
		/// </summary>
		public RevitTransaction Calculate(View3D currentView, DesignOption startDesignOption, DesignOption targetDesignOption, IList<DesignOption> modifiedDesignOptions)
		{
			var transaction = new RevitTransaction();

			// Switching from Main Model to a primary design option (no diff).
			if (startDesignOption == null && targetDesignOption != null && targetDesignOption.IsPrimary)
			{
				_logger.LogDebug($"Switching from Main Model to primary design option '{targetDesignOption.Name}'");
			}
			// Switching from a Primary design option to Main Model (no diff).
			else if (targetDesignOption == null && startDesignOption != null && startDesignOption.IsPrimary)
			{
				_logger.LogDebug($"Switching from Primary design option '{startDesignOption.Name}' to  Main Model");
			}
			// Switching (or initializing) to a none-primary design option.
			else if (startDesignOption == null && targetDesignOption.IsPrimary == false)
			{
				_logger.LogDebug($"Switching from Main Model to none primary design option '{targetDesignOption.Name}'");
				// All elements of the target option become visible.
				var addedElements = GetElementsOfDesignOption(currentView, targetDesignOption.Id).ToElementIds();
				transaction.AddedElementIds.UnionWith(addedElements);

				// remove all primary design options from current view
				foreach (var designOption in modifiedDesignOptions)
				{
					// Only the first matching primary option other than the target is hidden,
					// because of the break.
					if (designOption.Id != targetDesignOption.Id && designOption.IsPrimary)
					{
						var deletedElements = GetElementsOfDesignOption(currentView, designOption.Id).ToElementIds();
						transaction.DeletedElementIds.UnionWith(deletedElements);

						break;
					}
				}
			}
			// Switching from a none-primary design option back to main model.
			else if (targetDesignOption == null && startDesignOption.IsPrimary == false)
			{
				_logger.LogDebug($"Switching from none primary design option '{startDesignOption.Name}' to  Main Model");
				var deletedElements = GetElementsOfDesignOption(currentView, startDesignOption.Id).ToElementIds();
				transaction.DeletedElementIds.UnionWith(deletedElements);

				// add all primary design options to current view
				foreach (var designOption in modifiedDesignOptions)
				{
					if (designOption.Id != startDesignOption.Id && designOption.IsPrimary)
					{
						var addedElements = GetElementsOfDesignOption(currentView, designOption.Id).ToElementIds();
						transaction.AddedElementIds.UnionWith(addedElements);

						break;
					}
				}
			}
			// Switching between two design options: the old option's elements are replaced by the new one's.
			else if (startDesignOption != null && targetDesignOption != null && startDesignOption.Id != targetDesignOption.Id)
			{
				_logger.LogDebug($"Switching from design option '{startDesignOption.Name}' to design option '{targetDesignOption.Name}'");
				transaction.DeletedElementIds.UnionWith(GetElementsOfDesignOption(currentView, startDesignOption.Id).ToElementIds());
				transaction.AddedElementIds.UnionWith(GetElementsOfDesignOption(currentView, targetDesignOption.Id).ToElementIds());
			}

			return transaction;
		}

		private static FilteredElementCollector GetElementsOfDesignOption(View3D view, ElementId designOptionId)
		{
			return new FilteredElementCollector(view.Document)
			       .WherePasses(new ElementDesignOptionFilter(designOptionId));
		}
	}
}
