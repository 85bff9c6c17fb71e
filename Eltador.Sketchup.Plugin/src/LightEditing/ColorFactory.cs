/*
 * Builds Paint values from byte colour channels while keeping the concrete type private. Both
 * factory methods return a ColorValue whose four channels are set once at construction and can
 * only be read afterwards, so a Paint obtained here never changes.
 */
namespace LightEditing
{
    public static class ColorFactory
    {
        public static Paint Create(byte red, byte green, byte blue, byte alpha)
        {
            return new ColorValue(red, green, blue, alpha);
        }

        /// <summary>
        /// Alpha 255 is the top of the byte range, so this is Create with full opacity.
        /// </summary>
        public static Paint CreateOpaque(byte red, byte green, byte blue)
        {
            return new ColorValue(red, green, blue, 255);
        }

        private class ColorValue : Paint
        {
            private readonly byte red;
            private readonly byte green;
            private readonly byte blue;
            private readonly byte alpha;

            public ColorValue(byte red, byte green, byte blue, byte alpha)
            {
                this.red = red;
                this.green = green;
                this.blue = blue;
                this.alpha = alpha;
            }

            public byte Red
            {
                get { return red; }
            }
            public byte Green
            {
                get { return green; }
            }
            public byte Blue
            {
                get { return blue; }
            }
            public byte Alpha
            {
                get { return alpha; }
            }
        }
    }
}
