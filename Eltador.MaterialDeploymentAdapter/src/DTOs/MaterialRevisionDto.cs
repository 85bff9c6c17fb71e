/*
 * Pairs a material's Guid identifier with an integer revision, marked serializable for runtime
 * serializers.
 */
using System;

namespace Eltador.MaterialDeployment.Adapter.DTOs
{
    [Serializable]
    public class MaterialRevisionDto
    {
        public MaterialRevisionDto()
        {
            
        }

        public Guid Identifier { get; set; }

        public Int32 Revision { get; set; }
    }
}
