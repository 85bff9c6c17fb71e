/*
 * Turns a filename validation result into a yes/no confirmation, and shows the user an
 * acknowledgment through the interaction provider when the format is unsupported. Valid results
 * pass straight through, and invalid ones are judged by their error status.
 */
using Eltador.Localization;
using Eltador.Materials.Textures;

namespace Eltador.Gui.Materials.Textures
{
    public class FilenameValidationInteractionService : IFilenameValidationInteractionService
    {
        protected readonly IInteractionProvider InteractionProvider;
        public FilenameValidationInteractionService(IInteractionProvider interactionProvider)
        {
            InteractionProvider = interactionProvider;
        }

        public virtual bool ConfirmValidationResult(IFilenameValidationResult validationResult)
        {
            if (validationResult.IsValid)
            {
                return true;
            }

            // An invalid result whose status is None still confirms. UnsupportedFormat shows the
            // message before rejecting, and any other status rejects without telling the user.
            switch (validationResult.FileNameErrorStatus)
            {
                case FileNameErrorStatus.None:
                    {
                        return true;
                    }

                case FileNameErrorStatus.UnsupportedFormat:
                    {
                        InteractionProvider.RequestAcknowledgment(MaterialEditor.ImageFiles_Unsupported_Title,
                            MaterialEditor.Imagefiles_Unsupported_Body);
                        return false;
                    }

                default:
                    return false;
            }
        }
    }
}
