namespace Eltador.Gui
{
    /// <summary>
    /// A dataset providing the content for a generic About box.
    /// All members should return empty strings rather than NULL values.
    /// </summary>
    public interface IAboutDataProvider
    {
        /// <summary>Gets the localized product title.</summary>
        /// <value>A localized product title.</value>
        string Title { get; }

        /// <summary>Gets the build date of the product.</summary>
        /// <value>A formatted date string of the build date.</value>
        string BuildDate { get; }

        /// <summary>Gets the product's version.</summary>
        /// <value>The product's version.</value>
        string EltadorVersion { get; }

        /// <summary>Gets the current renderer's version.</summary>
        /// <value>A formatted string containing the version information of the renderer.</value>
        string RendererVersion { get; }

        /// <summary>Gets the localized description of the product.</summary>
        /// <value>A localized description of the product.</value>
        string Description { get; }

        /// <summary>Gets the product's copyright string.</summary>
        /// <value>The product's copyright string.</value>
        string Copyright { get; }

        /// <summary>Gets the company's name.</summary>
        /// <value>The company's name.</value>
        string Company { get; }

        /// <summary>Gets the localized "read more" hyperlink text.</summary>
        /// <value>The localized "read more" hyperlink text.</value>
        string LinkText { get; }

        /// <summary>Gets the "read more" hyperlink URL.</summary>
        /// <value>A string containing a Uniform Resource Locator.</value>
        string LinkUri { get; }
    }
}
