/*
 * Serializable enum with explicit, non-contiguous values 0, 2, 10 and 11.
 */
namespace Eltador.Assets
{
    using System;

    [Serializable]
    public enum ContentProvider
    {
        Eltador,
        External = 2,
        Evermotion = 10,
        _3dPeople = 11,
    }
}
