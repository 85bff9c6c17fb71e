/*
 * Result of checking a BCF archive's project name against the open document.
 */
namespace Eltador.Collaboration.Bcf
{
    public class BcfProjectValidationResult
    {
        public bool Valid { get; set; }
        public string ProjectName { get; set; }
    }
}
