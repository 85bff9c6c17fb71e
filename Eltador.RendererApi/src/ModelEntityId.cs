/*
 * Serializable pair of unsigned ids, one for the model and one for the instance; the constructor
 * stores both as given and enforces neither remark's rule.
 */
using System;

namespace Eltador.RendererApi
{
    [Serializable]
    public struct ModelEntityId
    {
         ///<remarks>Non-zero.</remarks>
         public uint ModelId;

         ///<remarks>Can be Zero.</remarks>
         public uint InstanceId;

         public ModelEntityId(uint modelId, uint instanceId)
         { ModelId = modelId;
           InstanceId = instanceId;
         }
    }
}
