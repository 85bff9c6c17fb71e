namespace Eltador.Panorama.Dto
{
    /// <summary>
    /// Camera position and orientation (roll, pitch, yaw) stored with an account panorama.
    /// </summary>
    public class PanoramaCamera
    {
        public float X { get; set; }

        public float Y { get; set; }

        public float Z { get; set; }

        public float Roll { get; set; }

        public float Pitch { get; set; }

        public float Yaw { get; set; }
    }
}
