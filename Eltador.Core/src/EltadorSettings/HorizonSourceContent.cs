/*
 * String values naming horizon sources: skybox, clear, and the older "Clear" plate value.
 */
namespace Eltador.EltadorSettings
{
    public class HorizonSourceContent
    {
        public const string LegacyClearHorizonPlateValue = "Clear";
        public const string SkyboxHorizonSource = "[Skybox]";
        public const string ClearHorizonSource = "[Clear]";
    }
}
