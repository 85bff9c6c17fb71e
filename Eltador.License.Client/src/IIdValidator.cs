/*
 * Declares an asynchronous yes-or-no check on an integer id.
 */
using System.Threading.Tasks;

namespace LicenseClient
{
	public interface IIdValidator
	{
		Task<bool> IsValidId(int id);
	}
}
