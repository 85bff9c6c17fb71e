/*
 * Thrown when a license dialog closes without a true result.
 */
using System;

namespace Eltador.License
{
    public class LicenseDialogQuitException : Exception
    {
    }
}
