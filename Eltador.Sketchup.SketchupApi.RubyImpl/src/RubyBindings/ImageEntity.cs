/*
 * Wraps a Ruby image object so .NET code can read and change it through method calls into the
 * interpreter. Each member sends one Ruby call on the held value and converts the result, with
 * lengths passed through RubyNumeric conversions both ways.
 */
namespace RubyBindings
{
    internal class ImageEntity : RubyEntity, IImage, IEntity
    {
        public ImageEntity(RubyValue value) : base(value) { }

        private static readonly RubyId heightId = (RubyId)StringTable.GetString(5992);
        private static readonly RubyId widthId = (RubyId)StringTable.GetString(6005);
        private static readonly RubyId averageColorId = (RubyId)StringTable.GetString(6016);
        private static readonly RubyId fileNameId = (RubyId)StringTable.GetString(6043);
        /// <summary>
        /// The path and the overwrite flag go to Ruby as two positional arguments, with overwrite
        /// false unless given.
        /// </summary>
        public void SaveToFile(string path, bool overwrite = false)
        {
            RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(5970), (RubyValue)path, (RubyValue)overwrite);
        }
        /// <summary>
        /// The Ruby result is cast to double and then passed through FromRubyLength, so the units
        /// are whatever that conversion produces.
        /// </summary>
        public double Height => RubyNumeric.FromRubyLength((double)RubyApi.CallMethod(RubyApi.Interpreter, Value, heightId));
        public double Width => RubyNumeric.FromRubyLength((double)RubyApi.CallMethod(RubyApi.Interpreter, Value, widthId));
        public void Resize(double width, double height)
        {
            // Both lengths go into one two-element Ruby array, width first, which is passed as the
            // method's only argument.
            RubyValue size = RubyApi.Interpreter.rb_ary_new_from_values(2, new RubyValue[] { (RubyValue)RubyNumeric.ToRubyLength(width), (RubyValue)RubyNumeric.ToRubyLength(height) });
            RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(5981), size);
        }
        public string FileName => (string)RubyApi.CallMethod(RubyApi.Interpreter, Value, fileNameId);
        public IColorSource AverageColor => new ColorWrapper(RubyApi.CallMethod(RubyApi.Interpreter, Value, averageColorId));
        /// <summary>
        /// A Ruby nil gives null rather than a wrapper around nil, so callers test the result for
        /// null.
        /// </summary>
        public static IImage WrapEntity(RubyValue value)
        {
            if (!RubyValue.AreEqual(value, RubyValue.Nil)) return new ImageEntity(value);
            return null;
        }
    }
}
