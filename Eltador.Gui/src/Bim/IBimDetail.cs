namespace Eltador.Gui.Bim
{
	/// <summary>
	/// An entry of the BIM element detail list: a single property (BimProperty) or a property group
	/// (BimGroup).
	/// </summary>
	public interface IBimDetail
	{
	}
}
