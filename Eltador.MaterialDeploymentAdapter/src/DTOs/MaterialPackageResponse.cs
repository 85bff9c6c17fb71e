/*
 * Package descriptor whose DownloadUrl is fetched to obtain the package stream.
 */
namespace Eltador.MaterialDeployment.Adapter.DTOs;

public class MaterialPackageResponse
{
    public string DownloadUrl { get; set; }
}
