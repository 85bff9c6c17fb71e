/*
 * Carries a material package's download address as a settable string; nothing is checked or
 * defaulted.
 */
namespace Eltador.MaterialDeployment.Adapter.DTOs
{
    public class MaterialPackageDto
    {
        public MaterialPackageDto()
        {
            
        }

        public string DownloadUrl { get; set; }

    }
}
