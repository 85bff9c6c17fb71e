/*
 * An abstract base whose only requirement is a read-only Int64 Id.
 */
using System;

namespace Eltador.SiteModels.DataTypes
{
    public abstract class SiteModelPseudo3dData
    {
        protected SiteModelPseudo3dData()
        {
        }
        
        public abstract Int64 Id { get; }
    }
}
