/*
 * Visual effect tagged ICON_COLOR that holds a color and three flags selecting outline, icon or
 * fill, the same choices HighlightIconColorParams carries.
 */
using GlmSharp;
using System;
using static Eltador.RendererApi.EltadorNativeWindowApi;

namespace Eltador.RendererApi
{
    [Serializable]
    [VisualEffect(EntityVisualEffects.ICON_COLOR)]
    public struct IconColorEffect : IVisualEffect
    {
        public vec4 Color {
            get;
            set;
        }
        
		public bool SetOutlineColor {
			get;
			set;
		}
		
		public bool SetIconColor {
			get;
			set;
		}
		
		public bool SetFillColor {
			get;
			set;
		}
    }
}
