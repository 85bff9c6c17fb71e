/*
 * Plain data holder with public Name, Category and Description string fields.
 */
namespace App
{
  internal class LightFileRecord
  {
    public string Name;
    public string Category;
    public string Description;
  }
}
