namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// A host material: its shaders, and the Eltador data attached to it (null when none is).
    /// </summary>
    public class NativeMaterial
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public IColorShader ColorShader { get; set; }

        public IReflectivityShader ReflectivityShader { get; set; }

        public ITransparencyShader TransparencyShader { get; set; }

        public IBumpShader BumpShader { get; set; }

        public EltadorMaterial Attached { get; set; }
    }
}
