/*
 * Builds the about box's texts on every read, from injected readers and the active language.
 * Nothing is cached, so the versions and the date reflect the moment of the call.
 */
using System;
using System.IO;
using Eltador.EltadorSettings.Localization;
using Eltador.Localization;

namespace Eltador.Gui
{
    /// <summary>
    /// The about box's content: the versions read from the product and the renderer, the build date of this
    /// assembly's file in the active language, and the product's names and link.
    /// </summary>
    public class AboutDataProvider : IAboutDataProvider
    {
        private const string ProductName = "Eltador";

        private readonly IProductVersionReader _productVersionReader;
        private readonly IRendererVersionReader _rendererVersionReader;
        private readonly ILanguagesProvider _languagesProvider;

        public AboutDataProvider(IProductVersionReader productVersionReader, IRendererVersionReader rendererVersionReader, ILanguagesProvider languagesProvider)
        {
            _productVersionReader = productVersionReader;
            _rendererVersionReader = rendererVersionReader;
            _languagesProvider = languagesProvider;
        }

        public string Title => ProductName;

        public string BuildDate
        {
            get
            {
                // An empty Location leads to an empty build date instead of a file lookup.
                string location = typeof(AboutDataProvider).Assembly.Location;
                return string.IsNullOrEmpty(location)
                    ? string.Empty
                    : File.GetLastWriteTime(location).ToString("d", _languagesProvider.ActiveLanguage);
            }
        }

        /// <summary>
        /// A reader that returns null gives an empty string, so callers never get null.
        /// </summary>
        public string EltadorVersion => _productVersionReader.ReadVersion() ?? string.Empty;

        public string RendererVersion => _rendererVersionReader.ReadVersion() ?? string.Empty;

        public string Description => string.Empty;

        /// <summary>
        /// The year comes from the local clock at each read.
        /// </summary>
        public string Copyright => $"© {DateTime.Now.Year} {ProductName}. {Miscellaneous.About_AllRightsReserved}";

        public string Company => ProductName;

        public string LinkText => Miscellaneous.About_VisitDownloadArea;

        public string LinkUri => string.Empty;
    }
}
