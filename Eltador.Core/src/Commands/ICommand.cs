using System.ComponentModel;
using System.Xml.Serialization;

namespace Eltador.Commands
{
	/// <summary>
	/// Common interace for UI Commands.
	/// </summary>
	public interface ICommand : INotifyPropertyChanged
	{
		/// <summary>
		/// Invokes the command.
		/// </summary>
		void Execute();

		/// <summary>
		/// Title of the command.
		/// </summary>
		string Title { get; }

		/// <summary>
		/// Help text of the command.
		/// </summary>
		string HelpText { get; }

		/// <summary>
		/// Help text fixed value to allow infinite shortcut recording.
		/// </summary>
		string FixedHelpText { get; }

		/// <summary>
		/// Icon name of the command.
		/// </summary>
		/// <returns>Icon name</returns>
		string IconName { get; }

		/// <summary>
		/// Whether the command is currently active or not.
		/// </summary>
		bool IsEnabled { get; }

		/// <summary>
		/// Whether the option represented by this command is checked or not - only used for toggle-commands.
		/// </summary>
		bool IsChecked { get; }

		/// <summary>
		/// Whether the command is visible as a shortcut button in the toolbar.
		/// Only applies to the toolbar, not the 3d viewport.
		/// </summary>
		bool IsVisibleInToolbar { get; }
	}
}
