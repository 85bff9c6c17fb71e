/*
 * Supplies two configuration strings, one read from string resources by numeric ID, one from
 * localization resources.
 */
namespace MaterialConversion
{
    public class DefaultConfiguration : IConfiguration
    {
        public DefaultConfiguration()
        {
        }


        public string LocalizedLabel => StringResources.ReadString(1159);

        public string SceneName => Eltador.Localization.Revit.Scene_Name;
    }
}
