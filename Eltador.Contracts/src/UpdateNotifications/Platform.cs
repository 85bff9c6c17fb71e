/*
 * Names the two operating platforms. Win comes first and is therefore the default.
 */
namespace Eltador.UpdateNotifications {
	public enum Platform { Win, Mac }
}
