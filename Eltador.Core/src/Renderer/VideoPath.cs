/*
 * Observable record of one document's video path: serialized data, keyframe count and edit state,
 * settable only inside the assembly. IsValid is derived from the keyframe count, and a change
 * notification is raised for it whenever the count actually changes.
 */
using Eltador.Cad.Documents;

namespace Eltador.Renderer
{
    public class VideoPath : ObservableObject
    {
        private byte[] _data;
        private int _keyframeCount;
        private VideoPathState _state;

        public ICadDocument Document { get; }

        public byte[] Data
        {
            get => _data;
            internal set => SetProperty(ref _data, value);
        }

        public int KeyframeCount
        {
            get => _keyframeCount;
            internal set
            {
                if (SetProperty(ref _keyframeCount, value))
                {
                    RaisePropertyChanged(nameof(IsValid));
                }
            }
        }

        /// <summary>
        /// At least two keyframes are needed; the -1 used while loading counts as invalid.
        /// </summary>
        public bool IsValid => KeyframeCount >= 2;

        public VideoPathState State
        {
            get => _state;
            internal set => SetProperty(ref _state, value);
        }

        public VideoPath(ICadDocument document, byte[] data, int keyframeCount, VideoPathState state)
        {
            Document = document;
            // Goes through the property setters, so the constructor uses the same change logic as
            // later updates.
            Data = data;
            KeyframeCount = keyframeCount;
            State = state;
        }
    }
}
