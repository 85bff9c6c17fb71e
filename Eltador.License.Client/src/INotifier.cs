/*
 * Declares sending a LicenseRequest as a message, asynchronously.
 */
using System.Threading.Tasks;

namespace LicenseClient
{
	public interface INotifier
	{
		Task SendMessage(LicenseRequest request);
	}
}
