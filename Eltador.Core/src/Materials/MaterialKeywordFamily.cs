namespace Eltador.Materials
{
	/// <summary>
	///     Denotes a keyword family which is used for mouse over highlights in certain cases.
	/// </summary>
	public enum MaterialKeywordFamily
	{
		/// <summary>
		///     No keyword family known. This will never be highlighted by design.
		/// </summary>
		UNDEFINED,

		/// <summary>
		///     Keyword family ceramics.
		/// </summary>
		CERAMIC,

		/// <summary>
		///     Keyword family cloth.
		/// </summary>
		CLOTH,

		/// <summary>
		///     Keyword family emissive.
		/// </summary>
		EMISSIVE,

		/// <summary>
		///     Keyword family foliage.
		/// </summary>
		FOLIAGE,

		/// <summary>
		///     Keyword family frosted.
		/// </summary>
		FROSTED,

		/// <summary>
		///     Keyword family glass.
		/// </summary>
		GLASS,

		/// <summary>
		///     Keyword family glazing.
		/// </summary>
		GLAZING,

		/// <summary>
		///     Keyword family grass.
		/// </summary>
		GRASS,

		/// <summary>
		///     Keyword family marble.
		/// </summary>
		MARBLE,

		/// <summary>
		///     Keyword family metal.
		/// </summary>
		METAL,

		/// <summary>
		///     Keyword family mirror.
		/// </summary>
		MIRROR,

		/// <summary>
		///     Keyword family plastic.
		/// </summary>
		PLASTIC,

		/// <summary>
		///     Keyword family polished.
		/// </summary>
		POLISHED,

		/// <summary>
		///     Keyword family water.
		/// </summary>
		WATER
	}
}
