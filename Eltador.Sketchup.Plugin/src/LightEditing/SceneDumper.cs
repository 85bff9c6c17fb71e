/*
 * Writes a text dump of a model to the injected logger. It first logs a header with the model, its
 * active path and its edit transform, then the top-level entities, then each definition's entities
 * after a blank line, and finally a closing line. Each entity gets one line whose format depends
 * on its kind.
 */
using System.Linq;

namespace LightEditing
{
	public class SceneDumper
	{
		private readonly ILogger logger;

		public SceneDumper(ILogger logger)
		{
			this.logger = logger;
		}

		public void Dump(SketchupModel model)
		{
			WriteLine(string.Format(StringTable.GetString2(9736), model));
			// The active path entries are joined into one string, using a separator taken from the
			// string table.
			var activePath = string.Join(StringTable.GetString2(9771), model.ActivePath().AsEnumerable());
			WriteLine(string.Format(StringTable.GetString2(9776), activePath));
			WriteLine(string.Format(StringTable.GetString2(9809), model.EditTransform));
			WriteLine();
			WriteLine(StringTable.GetString2(9848));
			Dump(model.Entities);

			foreach (var definition in model.Definitions())
			{
				WriteLine();
				WriteLine(string.Format(StringTable.GetString2(9909), definition));
				Dump(definition.Entities);
			}

			WriteLine(string.Format(StringTable.GetString2(9916), model));
		}

		private void Dump(IEntityCollection entities)
		{
			// ToArray makes the loop run over an array snapshot of the collection rather than the
			// live collection.
			foreach (var entity in entities.ToArray())
			{
				Dump(entity);
			}
		}

		private void Dump(SketchupEntity entity)
		{
			var current = entity;

			if (current == null)
			{
				return;
			}

			// Only faces, groups and component instances are written; entities of any other kind
			// produce no output.
			var face = current as IFace;
			var group = current as IGroupEntity;
			var component = current as ComponentInstance;

			if (face != null)
			{
				var ch = face;
				// A face line shows the face and the first point of its mesh at vertex resolution.
				WriteLine(string.Format(StringTable.GetString2(9947), ch, ch.Mesh(MeshResolution.Vertices).GetPoints()[0]));
				return;
			}

			if (group != null)
			{
				var groupEntity = group;
				// Groups and component instances share one format: the entity, its definition Id,
				// then its transformation.
				WriteLine(string.Format(StringTable.GetString2(10012), groupEntity, groupEntity.Definition.Id, groupEntity.Transformation));
				return;
			}

			if (component != null)
			{
				var componentInstance = component;
				WriteLine(string.Format(StringTable.GetString2(10012), componentInstance, componentInstance.Definition.Id, componentInstance.Transformation));
				return;
			}
		}

		private void WriteLine(string message = "")
		{
			Log.Info(this.logger, message);
		}
	}
}
