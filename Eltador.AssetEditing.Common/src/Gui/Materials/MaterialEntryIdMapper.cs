/*
 * Converts package filenames to MaterialEntryId by wrapping the string, and back by casting the
 * entry's native id to string.
 */
using Eltador.Materials.Listing;

namespace Eltador.ContentTooling.Common.Gui.Materials
{
  public static class MaterialEntryIdMapper
  {
    public static MaterialEntryId ConvertFilenameToEntryId(string packageFilename)
    {
      return new MaterialEntryId(packageFilename);
    }

    public static string ConvertEntryIdToFilename(MaterialEntryId materialEntryId)
    {
      return (string)materialEntryId.GetNativeId();
    }
  }
}
