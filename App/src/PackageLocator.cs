/*
 * Maps a class name to the path of a package file under the configured package source directory. A
 * static, case-insensitive table pairs each known class name with a folder name, and
 * TryResolvePath looks the name up and, on a hit, joins the directory, that folder and a formatted
 * file name into one path. The table is built once when the type is first used and is only read
 * afterwards, so the only per-instance state is the settings object given to the constructor.
 */
namespace App
{
  using System;
  using System.Collections.Generic;
  using System.IO;

  public class PackageLocator
  {
    /// <summary>
    /// Keys are class names and values are folder names, compared with InvariantCultureIgnoreCase,
    /// so a lookup that differs from a key only in letter case still matches. The collection
    /// initializer calls Add for each pair, so two keys equal under that comparer would throw when
    /// the type is first used, and every later use of PackageLocator would then fail. Values may
    /// repeat, and several entries here share the same value, so distinct class names can resolve
    /// to the same path.
    /// </summary>
    private static readonly Dictionary<string, string> ServiceLocationNamespaceMap = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
    {
      {EmbeddedStrings.GetString(23870), EmbeddedStrings.GetString(23881)},
      {EmbeddedStrings.GetString(23954), EmbeddedStrings.GetString(23971)},
      {EmbeddedStrings.GetString(24044), EmbeddedStrings.GetString(24065)},
      {EmbeddedStrings.GetString(24138), EmbeddedStrings.GetString(24147)},
      {EmbeddedStrings.GetString(24220), EmbeddedStrings.GetString(24237)},
      {EmbeddedStrings.GetString(24310), EmbeddedStrings.GetString(24327)},
      {EmbeddedStrings.GetString(24400), EmbeddedStrings.GetString(24417)},
      {EmbeddedStrings.GetString(24490), EmbeddedStrings.GetString(24503)},
      {EmbeddedStrings.GetString(24576), EmbeddedStrings.GetString(24591)},
      {EmbeddedStrings.GetString(24664), EmbeddedStrings.GetString(24677)},
      {EmbeddedStrings.GetString(24750), EmbeddedStrings.GetString(24765)},
      {EmbeddedStrings.GetString(24838), EmbeddedStrings.GetString(24853)},
      {EmbeddedStrings.GetString(24926), EmbeddedStrings.GetString(24959)},
      {EmbeddedStrings.GetString(25032), EmbeddedStrings.GetString(25057)},
      {EmbeddedStrings.GetString(25130), EmbeddedStrings.GetString(25155)},
      {EmbeddedStrings.GetString(25228), EmbeddedStrings.GetString(25245)},
      {EmbeddedStrings.GetString(25318), EmbeddedStrings.GetString(25329)},
      {EmbeddedStrings.GetString(25402), EmbeddedStrings.GetString(25413)},
      {EmbeddedStrings.GetString(25486), EmbeddedStrings.GetString(25501)},
      {EmbeddedStrings.GetString(25574), EmbeddedStrings.GetString(25601)},
      {EmbeddedStrings.GetString(25674), EmbeddedStrings.GetString(25689)},
      {EmbeddedStrings.GetString(25762), EmbeddedStrings.GetString(25777)},
      {EmbeddedStrings.GetString(25850), EmbeddedStrings.GetString(25865)},
      {EmbeddedStrings.GetString(25938), EmbeddedStrings.GetString(25953)},
      {EmbeddedStrings.GetString(26026), EmbeddedStrings.GetString(26059)},
      {EmbeddedStrings.GetString(26132), EmbeddedStrings.GetString(26151)},
      {EmbeddedStrings.GetString(26224), EmbeddedStrings.GetString(26243)},
      {EmbeddedStrings.GetString(26316), EmbeddedStrings.GetString(26341)},
      {EmbeddedStrings.GetString(26414), EmbeddedStrings.GetString(26431)},
      {EmbeddedStrings.GetString(26504), EmbeddedStrings.GetString(26521)},
      {EmbeddedStrings.GetString(26594), EmbeddedStrings.GetString(26611)},
      {EmbeddedStrings.GetString(26684), EmbeddedStrings.GetString(26701)},
      {EmbeddedStrings.GetString(26774), EmbeddedStrings.GetString(26779)},
      {EmbeddedStrings.GetString(26852), EmbeddedStrings.GetString(26879)},
      {EmbeddedStrings.GetString(26952), EmbeddedStrings.GetString(26969)},
      {EmbeddedStrings.GetString(27042), EmbeddedStrings.GetString(27059)},
      {EmbeddedStrings.GetString(27132), EmbeddedStrings.GetString(27149)},
      {EmbeddedStrings.GetString(27222), EmbeddedStrings.GetString(27239)},
      {EmbeddedStrings.GetString(27312), EmbeddedStrings.GetString(27331)},
      {EmbeddedStrings.GetString(27404), EmbeddedStrings.GetString(27423)},
      {EmbeddedStrings.GetString(27496), EmbeddedStrings.GetString(27529)},
      {EmbeddedStrings.GetString(27602), EmbeddedStrings.GetString(27617)},
      {EmbeddedStrings.GetString(27690), EmbeddedStrings.GetString(27703)},
      {EmbeddedStrings.GetString(7378), EmbeddedStrings.GetString(27776)},
      {EmbeddedStrings.GetString(7375), EmbeddedStrings.GetString(27849)},
      {EmbeddedStrings.GetString(27922), EmbeddedStrings.GetString(27925)},
      {EmbeddedStrings.GetString(27998), EmbeddedStrings.GetString(28001)},
      {EmbeddedStrings.GetString(28074), EmbeddedStrings.GetString(28079)},
      {EmbeddedStrings.GetString(28152), EmbeddedStrings.GetString(28157)},
      {EmbeddedStrings.GetString(28230), EmbeddedStrings.GetString(28235)},
      {EmbeddedStrings.GetString(28308), EmbeddedStrings.GetString(28313)},
      {EmbeddedStrings.GetString(28386), EmbeddedStrings.GetString(28389)},
      {EmbeddedStrings.GetString(28462), EmbeddedStrings.GetString(28473)},
      {EmbeddedStrings.GetString(28546), EmbeddedStrings.GetString(28563)},
      {EmbeddedStrings.GetString(28636), EmbeddedStrings.GetString(28653)},
      {EmbeddedStrings.GetString(28726), EmbeddedStrings.GetString(28743)},
      {EmbeddedStrings.GetString(28816), EmbeddedStrings.GetString(28833)},
      {EmbeddedStrings.GetString(28906), EmbeddedStrings.GetString(28917)},
      {EmbeddedStrings.GetString(28990), EmbeddedStrings.GetString(29009)},
      {EmbeddedStrings.GetString(29082), EmbeddedStrings.GetString(29101)},
      {EmbeddedStrings.GetString(29174), EmbeddedStrings.GetString(29193)},
      {EmbeddedStrings.GetString(29266), EmbeddedStrings.GetString(29285)},
      {EmbeddedStrings.GetString(29358), EmbeddedStrings.GetString(29377)},
      {EmbeddedStrings.GetString(29450), EmbeddedStrings.GetString(29469)},
      {EmbeddedStrings.GetString(29542), EmbeddedStrings.GetString(29561)},
      {EmbeddedStrings.GetString(29634), EmbeddedStrings.GetString(29647)},
      {EmbeddedStrings.GetString(29720), EmbeddedStrings.GetString(29739)},
      {EmbeddedStrings.GetString(29812), EmbeddedStrings.GetString(29647)},
      {EmbeddedStrings.GetString(29831), EmbeddedStrings.GetString(29850)},
      {EmbeddedStrings.GetString(29923), EmbeddedStrings.GetString(29942)},
      {EmbeddedStrings.GetString(30015), EmbeddedStrings.GetString(30034)},
      {EmbeddedStrings.GetString(30107), EmbeddedStrings.GetString(30126)},
      {EmbeddedStrings.GetString(30199), EmbeddedStrings.GetString(30228)},
      {EmbeddedStrings.GetString(30301), EmbeddedStrings.GetString(30318)},
      {EmbeddedStrings.GetString(30391), EmbeddedStrings.GetString(30408)},
      {EmbeddedStrings.GetString(30481), EmbeddedStrings.GetString(30498)},
      {EmbeddedStrings.GetString(30571), EmbeddedStrings.GetString(30588)},
      {EmbeddedStrings.GetString(30661), EmbeddedStrings.GetString(30678)},
      {EmbeddedStrings.GetString(30751), EmbeddedStrings.GetString(30758)},
      {EmbeddedStrings.GetString(30831), EmbeddedStrings.GetString(30846)},
      {EmbeddedStrings.GetString(30919), EmbeddedStrings.GetString(30936)},
      {EmbeddedStrings.GetString(31009), EmbeddedStrings.GetString(26969)},
      {EmbeddedStrings.GetString(31036), EmbeddedStrings.GetString(31067)},
    };

    /// <summary>
    /// Supplies PackageSourceDirectory, which is read anew on each successful lookup.
    /// </summary>
    private readonly PackageSettings packageSettings;

    /// <summary>
    /// The settings argument is stored without a null check, so a null value only surfaces as an
    /// exception when a lookup first matches.
    /// </summary>
    public PackageLocator(PackageSettings packageSettings)
    {
      this.packageSettings = packageSettings;
    }

    /// <summary>
    /// Returns true with a full path when className is a key in the table, otherwise false with
    /// path set to null, so callers should test the result before using path. A null className
    /// makes the dictionary lookup throw ArgumentNullException rather than return false.
    /// </summary>
    public bool TryResolvePath(string className, out string path)
    {
      if (ServiceLocationNamespaceMap.TryGetValue(className, out var serviceRevitVersion))
      {
        // The path has three parts: the source directory, a folder named by the mapped value, and
        // a file name made by passing that same value to an embedded format string. With directory
        // D and value V the result is Path.Combine(D, V, format(V)), a file one subfolder below D.
        path = Path.Combine(this.packageSettings.PackageSourceDirectory, serviceRevitVersion, string.Format(EmbeddedStrings.GetString(23853), serviceRevitVersion));
        return true;
      }

      // The out parameter must be assigned on every return, so the miss path sets it to null
      // explicitly.
      path = null;
      return false;
    }
  }
}
