/*
 * A material id and its revision, as listed in query results.
 */
namespace Eltador.MaterialDeployment.Adapter.DTOs;
[Serializable]
public class MaterialRevisionResponse
{
    public Guid Identifier { get; set; }
    public int Revision { get; set; }
}
