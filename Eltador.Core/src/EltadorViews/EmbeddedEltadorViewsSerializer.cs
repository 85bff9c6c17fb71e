namespace Eltador.EltadorViews
{
    /// <summary>
    /// Stores view data in the form of the views serializer. The embedded name is the name of the
    /// view the data belongs to.
    /// </summary>
    public class EmbeddedEltadorViewsSerializer : IEmbeddedDataSerializer<EltadorViewData>
    {
        private readonly IEltadorViewsSerializer _viewsSerializer;

        public EmbeddedEltadorViewsSerializer(IEltadorViewsSerializer viewsSerializer)
        {
            _viewsSerializer = viewsSerializer;
        }

        public string Serialize(EmbeddedData<EltadorViewData> data)
        {
            return _viewsSerializer.Serialize(data.Payload);
        }

        public EmbeddedData<EltadorViewData> Deserialize(string jsonSerializedData)
        {
            var viewData = _viewsSerializer.Deserialize(jsonSerializedData);
            return new EmbeddedData<EltadorViewData>(viewData.ViewReference?.Name, viewData);
        }

        public string ExtractEmbeddedName(string jsonSerializedData)
        {
            return Deserialize(jsonSerializedData).Name;
        }
    }
}
