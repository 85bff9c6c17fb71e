using System;

namespace Eltador.EltadorSettings
{
	/// <summary>
	/// Describes the owner of a settings object.
	/// </summary>
	public interface ISettingsOwner
	{
		/// <summary>
		/// Queues the trigger to happen once the SettingStateHelper is done with an operation.
		/// </summary>
		void QueueTriggers(Action action);
	}
}
