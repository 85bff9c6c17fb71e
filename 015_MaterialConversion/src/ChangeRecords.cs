using System;
using Eltador.Sollavex.Plugin.Models;

namespace MaterialConversion
{
	/// <summary>
	/// A change that concerns the whole document and has no object id.
	/// </summary>
	public sealed class GlobalChangeRecord: ChangeRecord
	{
		/// <summary>
		/// Passes a default id only to satisfy the base class; Id is overridden to throw.
		/// </summary>
		public GlobalChangeRecord(CallbackMetadata metadata): base(metadata, default(VgsId))
		{
		}

		/// <summary>
		/// Not available; this change has no object id.
		/// </summary>
		public override VgsId Id { get { throw new NotSupportedException(); } }
	}

	/// <summary>
	/// A deferred change without an object id.
	/// </summary>
	public sealed class DeferredChangeRecord: ChangeRecord
	{
		/// <summary>
		/// Its type alone decides how ChangeBuffer treats it; there is no object id.
		/// </summary>
		public DeferredChangeRecord(CallbackMetadata metadata): base(metadata, default(VgsId))
		{
		}

		/// <summary>
		/// Not available; this change has no object id.
		/// </summary>
		public override VgsId Id { get { throw new NotSupportedException(); } }
	}

	public sealed class FixtureRecord: ChangeRecord
	{
		public FixtureRecord(CallbackMetadata metadata, VgsId id): base(metadata, id)
		{
		}
	}

	public sealed class ElementRecord: ChangeRecord
	{
		public ElementRecord(CallbackMetadata metadata, VgsId id): base(metadata, id)
		{
		}
	}

	public sealed class LayerRecord: ChangeRecord
	{
		public LayerRecord(CallbackMetadata metadata, VgsId id): base(metadata, id)
		{
		}
	}

	public sealed class MaterialRecord: ChangeRecord
	{
		public MaterialRecord(CallbackMetadata metadata, VgsId id): base(metadata, id)
		{
		}
	}

	public sealed class ViewRecord: ChangeRecord
	{
		public ViewRecord(CallbackMetadata metadata, VgsId id): base(metadata, id)
		{
		}
	}
}
