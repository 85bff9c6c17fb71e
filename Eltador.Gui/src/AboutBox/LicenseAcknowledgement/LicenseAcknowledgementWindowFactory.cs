/*
 * Opens the acknowledgement window as a dialog bound to a fixed static list of the shipped
 * components. The list never changes at run time, so every dialog shows the same entries.
 */
using System.Collections.Generic;
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.AboutBox.LicenseAcknowledgement
{
    /// <summary>
    /// Shows the third-party components of this build with their licences.
    /// </summary>
    public class LicenseAcknowledgementWindowFactory : WindowFactoryBase<LicenseAcknowledgementWindow>
    {
        /// <summary>
        /// The packages this build ships.
        /// </summary>
        public static IReadOnlyList<LicenseAcknowledgementComponentEntryViewModel> Components { get; } = new[]
        {
            new LicenseAcknowledgementComponentEntryViewModel { Name = "Newtonsoft.Json", BaseText = "Copyright (c) 2007 James Newton-King", License = ComponentLicenseType.MIT },
            new LicenseAcknowledgementComponentEntryViewModel { Name = "Unity Container", BaseText = "Copyright (c) Unity Container Project", License = ComponentLicenseType.APACHE2 },
            new LicenseAcknowledgementComponentEntryViewModel { Name = "JetBrains.Annotations", BaseText = "Copyright (c) 2016 JetBrains http://www.jetbrains.com", License = ComponentLicenseType.MIT },
            new LicenseAcknowledgementComponentEntryViewModel { Name = "log4net", BaseText = "Copyright 2004-2021 The Apache Software Foundation", License = ComponentLicenseType.APACHE2 },
            new LicenseAcknowledgementComponentEntryViewModel { Name = "System.IdentityModel.Tokens.Jwt", BaseText = "Copyright (c) Microsoft Corporation", License = ComponentLicenseType.MIT },
        };

        /// <summary>
        /// The whole list is the DataContext, and the window binds its entries directly.
        /// </summary>
        public void ShowDialog()
        {
            // The callback gets the window that the base class creates; here it sets the data and
            // aligns the window with its owner.
            CreateAndShowDialog(window =>
            {
                window.DataContext = Components;
                window.AlignToOwner();
            });
        }
    }
}
