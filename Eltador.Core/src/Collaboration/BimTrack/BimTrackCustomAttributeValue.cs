namespace Eltador.Collaboration.BimTrack
{
	/// <summary>
	/// The value an issue holds for one custom attribute of its project: one of the attribute's
	/// predefined values, identified by its id and name.
	/// </summary>
	public class BimTrackCustomAttributeValue
	{
		/// <summary>
		/// Identifier of the predefined value; -1 when no value is chosen.
		/// </summary>
		public int Id { get; }

		public virtual string Name { get; }

		/// <summary>
		/// Identifier of the custom attribute the value belongs to.
		/// </summary>
		public int AttributeId { get; }

		public BimTrackCustomAttributeValue(int id, string name, int attributeId)
		{
			Id = id;
			Name = name;
			AttributeId = attributeId;
		}
	}
}
