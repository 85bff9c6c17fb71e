/*
 * Describes a Revit command whose title, help and button text come from EmbeddedStrings lookups;
 * the constructor only forwards its command data and logger to CommandBase.
 */
using Autodesk.Revit.DB;

namespace App
{
	public class ViewFilterCommand : CommandBase
	{
		public override string Title => EmbeddedStrings.GetString(11983);

		public override string Description => EmbeddedStrings.GetString(12143);

		public override string HelpText => EmbeddedStrings.GetString(12315);

		public override string ButtonText => EmbeddedStrings.GetString(12430);

		public override string GroupName => EmbeddedStrings.GetString(12541);

		public ViewFilterCommand(CommandData commandData, ILogger2 logger)
			: base(commandData, logger)
		{
		}
	}
}
