using System;
using System.Windows.Media.Imaging;
using Eltador.Assets.Gui;
using Eltador.Json.Converter;
using GlmSharp;
using log4net;
using Newtonsoft.Json;

namespace Eltador.Assets
{
	/// <summary>
    ///     Definition of an asset. Can be serialized through Json.
    /// </summary>
    [Serializable]
    public class AssetDefinition
    {
        #region Construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="AssetDefinition" /> class.
        /// </summary>
        public AssetDefinition()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the id of the asset.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        ///     Gets or sets the name of the asset.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the description of the asset.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        ///     Gets or sets the category of the asset.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        ///     Gets or sets the tags belonging to the asset.
        /// </summary>
        public string[] Tags { get; set; }

        /// <summary>
        ///     Gets or sets the language of the asset's name and description.
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        ///     Gets or sets the preview image of the asset.
        /// </summary>
        [JsonConverter(typeof(BitmapImageConverter))]
        public BitmapImage PreviewImage { get; set; }

        /// <summary>
        ///     Gets or sets the outline of the asset.
        /// </summary>
        public AssetOutline Outline { get; set; }

        /// <summary>
        ///     Denotes the provider of the asset content for provider request purposes.
        /// </summary>
        public ContentProvider ContentProvider { get; set; }

        #endregion
    }
}
