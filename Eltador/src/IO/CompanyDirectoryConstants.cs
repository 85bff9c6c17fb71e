/*
 * Folder names for the current and the older company data directory layouts.
 */
namespace Eltador.IO
{
    public static class CompanyDirectoryConstants
    {
        public static readonly string CompanyPathCurrent = "Eltador";
        public static readonly string CompanyPathOld = @"Syvemex Technologies\Eltador";
    }
}
