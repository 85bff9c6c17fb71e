/*
 * Declares string round-tripping for EltadorViewData: Serialize writes it out, Deserialize reads
 * it back.
 */
namespace Eltador.EltadorViews
{
    public interface IEltadorViewsSerializer
    {
        string Serialize(EltadorViewData viewData);
        EltadorViewData Deserialize(string data);
    }
}
