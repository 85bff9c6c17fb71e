namespace Eltador.Sketchup.SketchupApi.Sketchup
{
    /// <summary>
    /// The hidden string table EntityId.ToString reads is in no part; it is not decoded, so a lookup
    /// throws.
    /// </summary>
    internal static class StringResources
    {
        public static string GetString(int id)
        {
            throw new System.NotSupportedException($"Hidden string {id} is not available");
        }
    }
}
