namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Resolves family and template names to full file paths.
    /// </summary>
    public interface IEltadorFamilyPathHelper
    {
        /// <summary>
        /// Tries to get all data for an Eltador family.
        /// </summary>
        /// <param name="family">The Eltador Family</param>
        /// <param name="fullFamilyFilePath">Outputs the <paramref name="fullFamilyFilePath"/>.</param>
        /// <remarks>The <paramref name="fullFamilyFilePath"/> is only returned if the family file exists.</remarks>
        /// <returns>True if family data could be resolved.</returns>
        public bool TryGetEltadorFamilyFilePath(string family, out string? fullFamilyFilePath);

        /// <summary>
        /// Tries to get all data for an Eltador family template.
        /// </summary>
        /// <param name="template">The Eltador Family Template</param>
        /// <param name="fullTemplateFilePath">Outputs the <paramref name="fullTemplateFilePath"/>.</param>
        /// <remarks>The <paramref name="fullTemplateFilePath"/> is only returned if the family template file exists.</remarks>
        /// <returns>True if family template data could be resolved.</returns>
        public bool TryGetEltadorFamilyTemplateFilePath(string template, out string? fullTemplateFilePath);
    }

}
