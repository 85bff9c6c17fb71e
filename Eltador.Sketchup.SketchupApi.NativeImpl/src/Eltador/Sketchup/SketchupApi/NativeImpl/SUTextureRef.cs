/*
 * Wraps a native texture handle: reads size and scale, writes the image to disk, reads the file
 * name and alpha flag, and produces image reps. ImageRep and FileName both create a native object
 * first and have a native getter fill it by ref. The string is released here, while the image rep
 * goes back to the caller, who owns releasing it.
 */
using System;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    public struct SUTextureRef
    {
        public IntPtr Handle { get; set; }

        public static implicit operator SUEntityRef(SUTextureRef texture)
        {
            return NativeApi.Do.SUTextureToEntity(texture);
        }

        public void GetDimensions(out long width, out long height, out double sScale, out double tScale)
        {
            // The native status is ignored; the out values are whatever the call wrote.
            NativeApi.Do.SUTextureGetDimensions(this, out width, out height, out sScale, out tScale);
        }

        public void WriteToFile(string filePath)
        {
            NativeApi.Do.SUTextureWriteToFile(this, filePath);
        }

        public SUImageRepRef ImageRep(bool colorize)
        {
            var imageRep = SUImageRepRef.Create();
            // colorize picks the colorized image rep instead of the plain one.
            if (colorize)
            {
                NativeApi.Do.SUTextureGetColorizedImageRep(this, ref imageRep);
            }
            else
            {
                NativeApi.Do.SUTextureGetImageRep(this, ref imageRep);
            }
            return imageRep;
        }

        public string FileName
        {
            get
            {
                var str = SUStringRef.Create();
                try
                {
                    NativeApi.Do.SUTextureGetFileName(this, ref str);
                    return str.ToString();
                }
                finally
                {
                    str.Release();
                }
            }
        }

        public bool UseAlphaChannel
        {
            get
            {
                NativeApi.Do.SUTextureGetUseAlphaChannel(this, out var r);
                return r;
            }
        }
    }
}
