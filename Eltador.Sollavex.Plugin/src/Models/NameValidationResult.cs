/*
 * Lists the outcomes of validating a name; only Valid is zero.
 */
namespace Eltador.Sollavex.Plugin.Models
{
    public enum NameValidationResult
    {
        Valid = 0,
        Duplicate = 1,
        NameTooLong = 2,
    }
}
