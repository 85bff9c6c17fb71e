using System;
using System.Threading.Tasks;
using Eltador.Panorama;

namespace Eltador.Gui
{
    /// <summary>
    /// One panorama of the uploads manager: its local file and data, whether it is in the cloud (the account's
    /// copy when signed in, the anonymous upload otherwise), and the preview's rotation.
    /// </summary>
    public class PanoramaViewModel : ObservableObject
    {
        private readonly IPanoramaProvider _panoramaProvider;
        private double _rotation;
        private double _uploadProgress;

        public PanoramaViewModel(string file, PanoramaData data, IPanoramaProvider panoramaProvider)
        {
            File = file;
            Data = data;
            _panoramaProvider = panoramaProvider;
        }

        public string File { get; }

        public PanoramaData Data { get; private set; }

        public string Project => Data.ProjectName ?? Localization.UploadManagement.UnknownProject_Name;

        public DateTime TimeOfCreation => Data.TimeOfCreation;

        public bool IsStereo => Data.IsStereo;

        public byte[] Thumbnail => Data.ThumbnailContent;

        public string ViewLink => _panoramaProvider.GetViewLink(Data);

        public bool IsInCloud => _panoramaProvider.IsUploaded(Data);

        /// <summary>
        /// The horizontal view angle of the preview, in degrees.
        /// </summary>
        public double Rotation
        {
            get => _rotation;
            set => SetProperty(ref _rotation, value);
        }

        /// <summary>
        /// 0 to 1 while uploading.
        /// </summary>
        public double UploadProgress
        {
            get => _uploadProgress;
            private set => SetProperty(ref _uploadProgress, value);
        }

        /// <summary>
        /// A copy in the cloud can be removed when there is a way to name it: the account's id when signed in, the
        /// delete link of an anonymous upload otherwise.
        /// </summary>
        public bool CanRemoveFromCloud() =>
            IsInCloud && (Data.AccountPanoramaGuid != Guid.Empty || !string.IsNullOrEmpty(Data.DeleteLink));

        public async Task UploadAsync()
        {
            UploadProgress = 0;
            await _panoramaProvider.UploadAsync(File, new Progress<double>(value => UploadProgress = value));
            RaiseCloudStateChanged();
        }

        public void DeletePanorama()
        {
            _panoramaProvider.Delete(File);
        }

        public async Task RemoveFromCloudAsync()
        {
            await _panoramaProvider.DeleteFromCloudAsync(File, Data);
            RaiseCloudStateChanged();
        }

        /// <summary>
        /// Takes the data read again for the same file.
        /// </summary>
        public void Update(PanoramaData data)
        {
            Data = data;
            RaisePropertyChanged(nameof(Data));
            RaisePropertyChanged(nameof(Project));
            RaisePropertyChanged(nameof(Thumbnail));
            RaiseCloudStateChanged();
        }

        public void RaiseCloudStateChanged()
        {
            RaisePropertyChanged(nameof(IsInCloud));
            RaisePropertyChanged(nameof(ViewLink));
        }
    }
}
