namespace Eltador.Host
{
    /// <summary>
    /// A user that has no account.
    /// </summary>
    public class StandaloneEltadorUser : EltadorUser {
        public StandaloneEltadorUser()
        {
        }

        /// <summary>
        /// Always null, since a standalone user never signs in.
        /// </summary>
        public string AccountId => null;
    }
}
