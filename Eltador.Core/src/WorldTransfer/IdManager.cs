/*
 * Hands out increasing integer ids: the first call returns 1, and after Reset the next call
 * returns 1 again.
 */
using System.Threading;

namespace Eltador.WorldTransfer
{
    public class IdManager
    {
        private int _lastId;

        public int GetId()
        {
            // Interlocked.Increment gives concurrent callers distinct ids.
            return Interlocked.Increment(ref _lastId);
        }

        public void Reset()
        {
            _lastId = 0;
        }
    }
}
