using System;

namespace Eltador.Panorama.Dto
{
    /// <summary>
    /// Moves an anonymously uploaded panorama, named by the deletion guid of its delete link, into the user's account.
    /// </summary>
    public class MigrationRequest
    {
        public Guid DeletionGuid { get; set; }

        public string ProjectName { get; set; }

        public string Title { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public PanoramaCamera Camera { get; set; }

        public byte[] Thubmnail { get; set; }
    }
}
