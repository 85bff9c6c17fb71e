namespace Eltador.Cad.Views
{
    /// <summary>
    /// A base class to specify the position of the sun.
    /// </summary>
    public abstract class SunPosition
    {
        /// <summary>
        /// The internal constructor keeps sun position kinds inside this assembly.
        /// </summary>
        internal SunPosition() { }
    }
}
