/*
 * Builds new InputPoint and Camera objects in Ruby and wraps them for .NET callers. The two class
 * constants are looked up once, through Sketchup.SketchupModule, which runs Sketchup's static
 * constructor first.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

public class SketchupFactory : ISketchupFactory
{
	private static readonly RubyValue InputPointClass = RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "InputPoint");
	private static readonly RubyValue CameraClass = RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "Camera");

	public IInputPoint CreateInputPoint()
	{
		var inputPoint = RubyApi.rb_funcallv(RubyApi.Do, InputPointClass, "new");
		return new InputPoint(inputPoint);
	}

	public ICamera CreateCamera()
	{
		// Calls rb_class_new_instance with no arguments, which gives a camera with default
		// settings.
		var camera = RubyApi.Do.rb_class_new_instance(0, System.Array.Empty<RubyValue>(), CameraClass);
		return new Camera(camera);
	}
}
