using System;

namespace Eltador.CustomAssetEditor
{
  /// <summary>
  /// Meta information of the AssetProject. The title and the description are used for the AssetBrowser.
  /// </summary>
  [Serializable]
  public struct AssetMetaInfo
  {
    /// <summary>
    /// Either field may be null when read from a project whose attachment omits it.
    /// </summary>
    public string Title;
    public string Description;
  }
}
