/*
 * Declares sending a text message asynchronously, with an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LicenseClient
{
	public interface INotificationSender
	{
		Task SendNotification(string        message,
		                                                       CancellationToken cancellationToken = default);
	}
}
