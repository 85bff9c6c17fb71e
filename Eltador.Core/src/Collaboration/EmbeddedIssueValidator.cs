/*
 * Validates collaboration issues for embedded storage by checking only the title: a null or empty
 * title gives RequiredEmpty, any other title gives RequiredValid, and every other property name
 * returns null.
 */
namespace Eltador.Collaboration
{
    public class EmbeddedIssueValidator : ICollaborationIssueValidator
    {
        public CollaborationPropertyValidationResult Validate(ICollaborationIssue issue, string propertyName)
        {
            switch (propertyName)
            {
                case nameof(ICollaborationIssue.Title):
                    return string.IsNullOrEmpty(issue.Title)
                        ? CollaborationPropertyValidationResult.RequiredEmpty
                        : CollaborationPropertyValidationResult.RequiredValid;
                default:
                    return null;
            }
        }
    }
}
