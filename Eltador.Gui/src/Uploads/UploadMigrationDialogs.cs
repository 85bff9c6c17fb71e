using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Eltador.Account.Authentication;
using Eltador.Gui.Authentication;
using Eltador.Panorama;
using Eltador.WebStandalone.Dto;

namespace Eltador.Gui.Uploads
{
    /// <summary>
    /// The questions and messages of the uploads migration. The owner window is asked for only when a dialog is
    /// shown.
    /// </summary>
    public class UploadMigrationDialogs
    {
        private readonly IAuthenticationManager _authenticationManager;
        private readonly ExtendedLoginDialogFactory _loginDialogFactory;

        public UploadMigrationDialogs(IAuthenticationManager authenticationManager, ExtendedLoginDialogFactory loginDialogFactory)
        {
            _authenticationManager = authenticationManager;
            _loginDialogFactory = loginDialogFactory;
        }

        /// <summary>
        /// True when the user agrees to move the listed uploads into their account.
        /// </summary>
        public bool ShowPromptToMigrateUploadsDialog(Func<Window> owner, int panoramaCount, int standaloneCount)
        {
            string body = string.Join(Environment.NewLine + Environment.NewLine,
                Localization.UploadManagement.Migration_CloudUpgrade_Body,
                Localization.UploadManagement.Migration_MigrationItems_Title + Environment.NewLine +
                $"{Localization.UploadManagement.UploadType_MonoPanorama}: {panoramaCount}" + Environment.NewLine +
                $"{Localization.UploadManagement.UploadType_Standalone}: {standaloneCount}",
                Localization.UploadManagement.Migration_PromptWindow_Chaos_Body);
            return MessageBox.Show(owner(), body, Localization.UploadManagement.Migration_PromptWindow_Title,
                       MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Lists the uploads that could not be moved.
        /// </summary>
        public void ShowUploadMigrationFailedMessage(Func<Window> owner, IEnumerable<PanoramaData> failedPanoramas, IEnumerable<UserIdentifiedPackageDetails> failedStandalones)
        {
            var lines = failedPanoramas
                .Select(p => new FailedPanoramaMigrationViewModel(p.IsStereo) { ProjectName = p.ProjectName, TimeOfCreation = p.TimeOfCreation })
                .Select(p => $"{p.ProjectName}\t{p.TimeOfCreation}\t{p.Type}")
                .Concat(failedStandalones
                    .Select(s => new FailedStandaloneMigrationViewModel { ProjectName = s.ProjectName, TimeOfCreation = s.CreateTime })
                    .Select(s => $"{s.ProjectName}\t{s.TimeOfCreation}\t{Localization.UploadManagement.UploadType_Standalone}"));
            string body = Localization.UploadManagement.Migration_MigrationFailed_UploadsTitle + Environment.NewLine + string.Join(Environment.NewLine, lines);
            MessageBox.Show(owner(), body, Localization.UploadManagement.Migration_MigrationFailed_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Before an upload: a signed-in user goes on; others are asked to sign in (yes), to upload as a guest (no)
        /// or to stop (cancel). True when the upload goes on.
        /// </summary>
        public bool ShowPromptToLoginDialog(Func<Window> owner)
        {
            if (_authenticationManager.AuthenticationStatus == AuthenticationStatus.AUTHENTICATED)
            {
                return true;
            }

            Window ownerWindow = owner();
            switch (MessageBox.Show(ownerWindow, Localization.UploadManagement.UploadLoginPrompt_Body, Localization.UploadManagement.UploadLoginPrompt_Title,
                        MessageBoxButton.YesNoCancel, MessageBoxImage.Information))
            {
                case MessageBoxResult.Yes:
                    return _loginDialogFactory.ShowDialog(null, ownerWindow);
                case MessageBoxResult.No:
                    return true;
                default:
                    return false;
            }
        }
    }
}
