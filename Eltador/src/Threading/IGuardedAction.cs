namespace Eltador.Threading
{
    /// <summary>
    /// Wraps an just an Action with the necessary mechanism to allow us to wait for it to be invoked on the CAD thread.
    /// This is mainly to avoid a rabbit hole of generic helper classes or releasing and acquiring the lock repeatedly.
    /// </summary>
    public interface IGuardedAction
    {
        /// <summary>
        /// Takes and returns nothing; results travel through the implementing wrapper.
        /// </summary>
        void Invoke();
    }
}
