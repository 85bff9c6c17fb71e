/*
 * Holds a component's billboard settings unpacked from a native PackedFlags value rather than from
 * a native entity. The visible flag becomes the settable AlwaysFaceCamera, the locked flag becomes
 * the read-only ShadowsFaceSun, and the tag becomes the no-scale mask.
 */
namespace SceneModel
{
    public class BillboardBehavior : ModelElement, IBillboardBehavior, IElement
    {
        private bool alwaysFaceCamera;
        private readonly bool shadowsFaceSun;
        private ScaleMaskFlags noScaleMask;

        /// <summary>
        /// The base gets no model and no parent, since these settings come only from the packed
        /// flags.
        /// </summary>
        public BillboardBehavior(PackedFlags flags) : base(nativeModel: null, native: default(Entity), parent: null)
        {
            AlwaysFaceCamera = flags.IsVisible;
            shadowsFaceSun = flags.IsLocked;
            // The tag goes through int before the enum cast, so its integer value is taken
            // directly as the mask bits.
            NoScaleMask = (ScaleMaskFlags)(int)flags.Tag;
        }

        public bool AlwaysFaceCamera 
        {
            get
            {
                return alwaysFaceCamera;
            }
            set
            {
                alwaysFaceCamera = value;
            }
        }

        public bool ShadowsFaceSun 
        {
            get
            {
                return shadowsFaceSun;
            }
        }

        public ScaleMaskFlags NoScaleMask 
        {
            get
            {
                return noScaleMask;
            }
            set
            {
                noScaleMask = value;
            }
        }

    }
}
