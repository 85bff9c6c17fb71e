/*
 * Pairs an identifier with a revision number.
 */
using System;

namespace Eltador.Assets
{
    public class AssetRevisionTuple
    {
        public Guid Identifier { get; set; }
        public int Revision { get; set; }
    }
}
