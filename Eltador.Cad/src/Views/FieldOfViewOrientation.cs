namespace Eltador.Cad.Views;

/// <summary>
/// Acronyms:
/// H = Horizontal (Width)
/// V = Vertical (Height)
/// </summary>
public enum FieldOfViewOrientation
{
        /// <summary>
        /// Axis along which the field-of-view angle is measured.
        /// </summary>
        Horizontal,
        Vertical
}
