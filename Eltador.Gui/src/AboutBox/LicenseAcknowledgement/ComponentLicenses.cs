/*
 * Maps each component license kind to the license text shown for it.
 * LicenseAcknowledgementComponentEntryViewModel.LicenseText looks up an entry's License here, so
 * each enum member needs a key or that lookup throws KeyNotFoundException.
 */
using System.Collections.Generic;

namespace Eltador.Gui.AboutBox.LicenseAcknowledgement
{
    public enum ComponentLicenseType
    {
        BSD3_CLAUSE,
        BOOST_SOFTWARE,
        MIT,
        LGPL_V21,
        APACHE2,
        MOZILLA_PL2,
        MSPL,
        ISC,
        OFL,
        /// <summary>
        /// Maps to an empty string, but the entry view model never reads this key: proprietary
        /// entries show only their own BaseText.
        /// </summary>
        PROPRIETARY,
        PUBLIC_DOMAIN,
        ZLIB,
        THE_UNLICENSE,
    };

    public static class ComponentLicenseTexts
    {
        /// <summary>
        /// Holds one entry for each of the thirteen enum members, built once by the static
        /// initializer.
        /// </summary>
        public static Dictionary<ComponentLicenseType,string> LicenseTextMap { get; } = new Dictionary<ComponentLicenseType,string>()
        {
            { ComponentLicenseType.BSD3_CLAUSE, LicenseTexts.BSD3Clause },
            { ComponentLicenseType.BOOST_SOFTWARE, LicenseTexts.BoostSoftware },
            { ComponentLicenseType.MIT, LicenseTexts.MIT },
            { ComponentLicenseType.LGPL_V21, LicenseTexts.LGPLv21 },
            { ComponentLicenseType.APACHE2, LicenseTexts.Apache2 },
            { ComponentLicenseType.MOZILLA_PL2, LicenseTexts.MozillaPL2 },
            { ComponentLicenseType.MSPL, LicenseTexts.MSPL },
            { ComponentLicenseType.ISC, LicenseTexts.ISC },
            { ComponentLicenseType.OFL, LicenseTexts.OFL },
            { ComponentLicenseType.PROPRIETARY, string.Empty },
            { ComponentLicenseType.PUBLIC_DOMAIN, LicenseTexts.PublicDomain },
            { ComponentLicenseType.ZLIB, LicenseTexts.ZLIB },
            { ComponentLicenseType.THE_UNLICENSE, LicenseTexts.TheUnlicense },
        };
    }
}
