/*
 * Plain field container pairing a FamilyClass with sizing values; FitAabb starts false and BbSize
 * starts at zero.
 */
using GlmSharp;

namespace Eltador.RendererApi.DataModel
{
    public class RpcData
    {
        public FamilyClass FamilyClass;
        public bool FitAabb = false;
        public string ReplacedContentFilename;
        public string Guid;
        public vec3 BbSize = new vec3(0, 0, 0);
        public float HeightInFeet;
    }
}
