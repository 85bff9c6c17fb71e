/*
 * Per-category hit count returned alongside material query results.
 */
namespace Eltador.MaterialDeployment.Adapter.DTOs;
public class CategoryHits
{
    public Guid CategoryGuid { get; set; }
    public string Name { get; set; }
    public int NumberOfHits { get; set; }
}
