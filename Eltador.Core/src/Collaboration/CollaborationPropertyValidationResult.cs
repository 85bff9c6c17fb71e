/*
 * Immutable result of validating one collaboration property: whether the property is required,
 * whether its value passed, and an optional message. Two shared instances cover a required value
 * that passed and a required value that is empty.
 */
namespace Eltador.Collaboration
{
    public class CollaborationPropertyValidationResult
    {
        public static CollaborationPropertyValidationResult RequiredValid { get; } =
            new CollaborationPropertyValidationResult(true, true, null);

        public static CollaborationPropertyValidationResult RequiredEmpty { get; } =
            new CollaborationPropertyValidationResult(true, false, null);

        public bool IsRequired { get; }

        public bool IsValid { get; }

        public string Message { get; }

        public CollaborationPropertyValidationResult(bool isRequired, bool isValid, string message)
        {
            IsRequired = isRequired;
            IsValid = isValid;
            Message = message;
        }
    }
}
