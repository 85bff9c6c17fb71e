using System;


namespace Eltador.Panorama
{
	/// <summary>
	///		Wraps panorama information
	/// </summary>
	[Serializable]
	public class PanoramaData
    {
        #region Fields

        /// <summary>
        ///     The view id.
        /// </summary>
        public string ViewId;

        /// <summary>
        ///     The delete link.
        /// </summary>
        public string DeleteLink;

        /// <summary>
        ///     The project file.
        /// </summary>
        public string ProjectFile;

        /// <summary>
        ///     The project name.
        /// </summary>
        public string ProjectName;

        /// <summary>
        ///     The time of creation.
        /// </summary>
        public DateTime TimeOfCreation;

        /// <summary>
        ///     The view link.
        /// </summary>
        public string ViewLink;

        /// <summary>
        ///     Is it a stereo image?
        /// </summary>
        public bool IsStereo;

        /// <summary>
        ///     The width.
        /// </summary>
        public int Width;

        /// <summary>
        ///     The height.
        /// </summary>
        public int Height;

        /// <summary>
        ///     Did we upload with a trial version?
        /// </summary>
        public bool UploadedWithTrial;

        /// <summary>
        ///     Is the image rotated?
        /// </summary>
        public bool ImageIsRotated;

        /// <summary>
        ///     The camera parameters.
        /// </summary>
        public PanoramaCameraParams Camera;
        
        /// <summary>
        ///     The thumbnail content.
        /// </summary>
        public byte[] ThumbnailContent;

        /// <summary>
        ///     The image content.
        /// </summary>
        public byte[] ImageContent;

        /// <summary>
        ///     The id of the panorama in the user's account; empty when it is not uploaded there.
        /// </summary>
        public Guid AccountPanoramaGuid;

        /// <summary>
        ///     The view link of the panorama in the user's account.
        /// </summary>
        public string AccountViewLink;

        /// <summary>
        ///     Did we upload to the account with a trial version?
        /// </summary>
        public bool AccountPanoramaUploadedWithTrial;

        #endregion
    }
}
