/*
 * Carries panoramas keyed by filename to PanoramaRead listeners and onPanoramaLoad callbacks.
 * Clean is true only when the whole-dictionary constructor is used, and false for a single-file
 * update.
 */
using System;
using System.Collections.Generic;

namespace Eltador.Panorama;

public class PanoramaReadEventArgs : EventArgs
{
   #region Fields
   #endregion

   #region Constructor

   public PanoramaReadEventArgs(string file, PanoramaData panorama)
   {
      Panoramas = new Dictionary<string, PanoramaData> { { file, panorama } };
      Clean = false;
   }

   public PanoramaReadEventArgs(IDictionary<string, PanoramaData> panoramas)
   {
      Panoramas = panoramas;
      Clean = true;
   }

   #endregion

   #region Properties

   public IDictionary<string, PanoramaData> Panoramas { get; set; }

   public bool Clean { get; }

   #endregion

   #region Methods
   #endregion
}
