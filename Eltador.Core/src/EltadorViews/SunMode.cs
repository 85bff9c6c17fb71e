/*
 * Serializable two-member enum whose explicit values 0 and 1 keep stored numbers stable if members
 * are reordered.
 */
using System;

namespace Eltador.EltadorViews
{
    [Serializable]
    public enum SunMode
    {
        DATE = 0,
        VECTOR = 1,
    }
}
