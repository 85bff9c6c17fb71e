/*
 * Immutable carrier for a named resource's bytes and optional preview bytes. The preview is null
 * when not given.
 */
namespace Eltador.Collaboration
{
    public struct CollaborationResourceData
    {
        public string Name { get; }

        public byte[] Data { get; }

        public byte[] PreviewData { get; }

        public CollaborationResourceData(string name, byte[] data, byte[] previewData = null)
        {
            Name = name;
            Data = data;
            PreviewData = previewData;
        }
    }
}
