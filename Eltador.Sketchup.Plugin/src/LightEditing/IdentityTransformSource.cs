/*
 * Scene object whose transform is the identity matrix for every entity. Clearing it or attaching
 * it to a model throws NotSupportedException.
 */
using System;
using Eltador.RendererApi;
using Eltador.Sketchup.Plugin.Export;

namespace LightEditing
{
	public class IdentityTransformSource : ISceneObject
	{
		public IdentityTransformSource()
		{
		}

		public void Clear()
		{
			throw new NotSupportedException();
		}
		
		public void Attach(SketchupModel model)
		{
			throw new NotSupportedException();
		}

		public GlmSharp.mat4 ComputeTransform(EntityKey entity)
		{
			return GlmSharp.mat4.Identity;
		}
	}
}
