/*
 * Base for light placement models that report and accept a 4x4 transform.
 */
using GlmSharp;

namespace LightEditing
{
	public abstract class LightModelBase
	{
		public abstract mat4 GetTransform();

		public abstract void SetTransform(SketchupModel model, mat4 matrix);

		protected LightModelBase()
		{
		}
	}
}
