/*
 * Event data naming the file of a deleted panorama, set once at construction.
 */
using System;

namespace Eltador.Panorama
{
    public class PanoramaDeletedEventArgs : EventArgs
    {
        public PanoramaDeletedEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }
}
