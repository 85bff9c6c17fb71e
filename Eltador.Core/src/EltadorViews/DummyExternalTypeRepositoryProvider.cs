namespace Eltador.EltadorViews
{
    /// <summary>
    /// Adds no external view data types; only the local ones are known.
    /// </summary>
    public class DummyExternalTypeRepositoryProvider : IExternalTypeRepositoryProvider
    {
        public TypeRepository GetRepository()
        {
            return new TypeRepository();
        }
    }
}
