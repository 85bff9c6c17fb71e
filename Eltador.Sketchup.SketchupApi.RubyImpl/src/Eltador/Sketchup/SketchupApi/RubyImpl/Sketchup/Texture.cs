/*
 * Wraps a Ruby Texture. Height and Width come from Ruby in inches and are converted to meters, and
 * SetSize converts meters back to inches before writing size=. ImageHeight and ImageWidth are
 * pixel counts with no conversion. Create maps Ruby nil to null.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.UnitConversion;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal class Texture : Entity, ITexture
{
	public Texture(RubyValue value) : base(value)
	{
	}

	public void Write(string filename, bool colorize = false)
	{
		RubyApi.rb_funcallv(RubyApi.Do, Value, "write", filename, colorize);
	}

	public IImageRep? ImageRep(bool colorize = false)
	{
		// The result can be null, because it goes through ImageRep.Create.
		return global::Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup.ImageRep.Create(RubyApi.rb_funcallv(RubyApi.Do, Value, "image_rep", colorize));
	}

	/// <summary>
	/// The method id is built once in a static field and reused on every access.
	/// </summary>
	private static readonly RubyId IdHeight = "height";
	/// <summary>
	/// A height of 39.37 inches is read as about 1 meter.
	/// </summary>
	public double Height => LengthUnitConverter.InchToMeter((double)RubyApi.rb_funcallv(RubyApi.Do, Value, IdHeight));

	private static readonly RubyId IdWidth = "width";
	public double Width => LengthUnitConverter.InchToMeter((double)RubyApi.rb_funcallv(RubyApi.Do, Value, IdWidth));

	public int ImageHeight => (int)RubyApi.rb_funcallv(RubyApi.Do, Value, "image_height");

	public int ImageWidth => (int)RubyApi.rb_funcallv(RubyApi.Do, Value, "image_width");

	public void SetSize(double width, double height)
	{
		/*j: array = [Length.new(width), Length.new(height)]*/
		RubyValue array = RubyApi.Do.rb_ary_new_from_values(2,
			new RubyValue[] {
				LengthUnitConverter.MeterToInch(width),
				LengthUnitConverter.MeterToInch(height)
				});

		// The Ruby size= method receives both converted values in a single array of width then
		// height.
		RubyApi.rb_funcallv(RubyApi.Do, Value, "size=", array);
	}

	private static readonly RubyId IdFilename = "filename";
	public string FileName => (string)RubyApi.rb_funcallv(RubyApi.Do, Value, IdFilename);

	private static readonly RubyId IdAverageColor = "average_color";
	public gvec4<byte> AverageColor
	{
		get
		{
			var value = RubyApi.rb_funcallv(RubyApi.Do, Value, IdAverageColor);
			// Color.ToGlm turns the Ruby color into a four-byte vector.
			return Color.ToGlm(value);
		}
	}

	/// <summary>
	/// This hides Entity.Create so a texture value always yields a Texture wrapper, or null for
	/// nil.
	/// </summary>
	public static new ITexture? Create(RubyValue value)
	{
		if (value != RubyValue.Nil)
		{
			return new Texture(value);
		}

		return null;
	}
}
