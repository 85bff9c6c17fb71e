/*
 * Lets the user edit a sound source attached to a component instance. It draws the sound's symbol,
 * its full-volume disc and its falloff ring around the sound's center, and it supplies child tools
 * that drag the center and adjust the two distances. The view model drives the tool through
 * property-change notifications, which reload the selection, push the tool or refresh the cached
 * sound data. Activation flags flow back to the view model. The center in m_Model and
 * m_SelectedDefinition are shared state: UpdateFromSelection fills them, and drawing, bounds and
 * the child-tool callbacks read them.
 */
namespace LightEditing
{
	using System;
	using System.ComponentModel;
	using System.Linq;
	using Eltador.Sketchup.Plugin.Export;
	using GlmSharp;


	/// <summary>
	/// Tool to edit sound attributes defined by the user
	/// </summary>
	public class SoundSourceTool : CompositeTool
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SoundSourceTool" /> class.
		/// </summary>
		/// <param name="host">The tool host.</param>
		/// <param name="definitions">The serializer that reads the sound data of an entity.</param>
		/// <param name="exportTarget">The export target.</param>
		/// <param name="operationQueue">The operation queue.</param>
		/// <param name="viewModel">The sound editor.</param>
		/// <param name="logger">The logger.</param>
		/// <param name="meshExporter">The mesh exporter.</param>
		public SoundSourceTool(ToolHost host, SoundXmlSerializer definitions, ExportTarget exportTarget, IOperationQueue operationQueue,
			ISoundEditor viewModel, ILogger logger, MeshExporter meshExporter)
			: base(host, operationQueue, logger)
		{
			m_Definitions = definitions;
			m_ExportTarget = exportTarget;
			m_ViewModel = viewModel;
			m_MeshExporter = meshExporter;

			// The subscription lives for the whole object, so notifications arrive even while the
			// tool is not pushed; the handler checks IsToolActive where that matters.
			m_ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
		}


		private CenterTransform Model => m_Model;


		/// <inheritdoc />
		protected override void OnActivate()
		{
			var editedSound = m_ViewModel.EditedSound;
			// Rebuilds the center, the cached data and the child tools from whatever sound the
			// view model currently edits; a null sound clears the child tools.
			UpdateFromSelection(editedSound);
		}


		/// <inheritdoc />
		protected override void OnDeactivate(Canvas canvas)
		{
			m_ViewModel.IsToolActive = false;
		}


		/// <inheritdoc />
		protected override BoundsBuilder GetOwnBounds()
		{
			if (m_ViewModel.EditedSound == null)
				return null;

			var root = new BoundsBuilder();

			var center = m_MeshExporter.CreateSymbolBounds(m_SelectedDefinition);
			center.Translate(Model.Center.Value);
			root.AddChild(center);

			// The zero-volume distance gives a flat square of that half-width. For example, a
			// distance of 5 yields corners (-5,-5,0) and (5,5,0) before they are moved to the
			// center.
			float distance = UnitConverter.ToModelLength(m_SelectedDefinition.DistanceAtZeroVolume);
			vec3 zero = new vec3(distance, distance, 0f);

			var region = BoundsBuilder.FromDimensions(new[] { -zero, zero });
			region.Translate(Model.Center.Value);
			root.AddChild(region);

			return root;
		}


		/// <inheritdoc />
		protected override void OnDraw(Canvas canvas)
		{
			if (m_ViewModel.EditedSound == null)
				return;

			// The rotation is applied first and turns the local shapes about Z toward the camera
			// heading; the reference transform then places them at the sound's center.
			var transform = ReferenceTransformation * GetRotationMatrix(canvas);
			Func<vec3, dvec3> transformPoint = point => (dvec3)(transform * new vec4(point, 1f)).xyz;

			DrawMinimumVolumeCircle(canvas, transformPoint);
			DrawFullVolumeCircle(canvas, transformPoint);
			DrawFalloffRing(canvas, transformPoint);
		}


		/// <inheritdoc />
		protected override void OnActiveChanged(bool value)
		{
			// Leaving the active state with uncommitted changes rolls them back through Cancel.
			m_ViewModel.ChangeInProgress = value;
			if (!value)
				if (m_ViewModel.HasUnsavedChanges)
					m_ViewModel.Cancel();
		}


		/// <inheritdoc />
		protected override void OnOperationComplete()
		{
			m_ViewModel.IsToolActive = true;
		}


		/// <inheritdoc />
		protected override void EndActiveTool()
		{
			m_ViewModel.Commit();
		}


		/// <inheritdoc />
		protected override void OnMouseDownDefault(int flags, int screenX, int screenY, Canvas canvas)
		{
			// Only a picked instance whose definition yields sound data becomes the selection;
			// clicks on other geometry or on empty space change nothing.
			var instance = canvas.PickInstance(screenX, screenY);
			if (instance != null)
				if (m_Definitions.LoadFromEntity(instance.Definition) != null)
				{
					Sketchup.Application.Selection.Set(instance);
					canvas.Invalidate();
				}
		}


		private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs ea)
		{
			var propertyName = ea.PropertyName;
			// Property names are matched against string-table entries: the first reloads from the
			// edited sound, the second pushes this tool, and the third refreshes the cached data.
			if (propertyName == StringTable.GetString2(2320))
			{
				var editedSound = m_ViewModel.EditedSound;
				UpdateFromSelection(editedSound);
			}
			else if (propertyName == StringTable.GetString2(2266))
			{
				if (m_ViewModel.IsToolActive)
					Sketchup.Application.PushTool(this);
			}
			else if (propertyName == StringTable.GetString2(2411))
			{
				if (m_ViewModel.IsToolActive)
				{
					// The tool works on its own clone of the sound data, and drawing, bounds and
					// the distance getters all read that copy.
					m_SelectedDefinition = m_ViewModel.SoundData.Clone();
					Sketchup.Application.ActiveView.Invalidate();
				}
			}
		}


		private void UpdateFromSelection(ComponentInstance instance)
		{
			if (instance == null)
			{
				// An empty array removes every child tool, while the center and the cached
				// definition keep their previous values.
				SetChildTools(new InteractionTool[0]);
				return;
			}

			var transformation = instance.Transformation;
			// Column3.xyz is the translation part of the instance transform, which is the
			// instance's origin.
			Model.Center = transformation.Column3.xyz;
			m_SelectedDefinition = m_Definitions.LoadFromEntity(instance.Definition);

			// The drag tool moves the center. Each rotate tool reads one distance from the cached
			// copy and writes changes through the view model, and both are anchored at the center
			// with opposite Z axes.
			SetChildTools(new InteractionTool[]
			{
				new SnapDragTool(Sketchup, m_ExportTarget, GetCenter, SetCenter),
				new AxisRotateTool(GetDistanceAtFullVolume, m_ViewModel.SetDistanceAtFullVolume, GetCenter2, () => vec3.UnitZ),
				new AxisRotateTool(GetDistanceAtZeroVolume, m_ViewModel.SetDistanceAtZeroVolume, GetCenter3, () => -vec3.UnitZ)
			});
		}


		private mat4 ReferenceTransformation => Model.GetTransform();


		/// <summary>
		/// Gets the rotation around the z-axis for the view of the given canvas.
		/// </summary>
		public static mat4 GetRotationMatrix(Canvas canvas)
		{
			var direction = canvas.Camera.Direction;
			// Atan2(x, y) measures the camera heading from +Y. A direction of (1,0) gives π/2, so
			// the returned matrix rotates by -π/2.
			return mat4.RotateZ((float)-Math.Atan2(direction.x, direction.y));
		}


		private Nullable<vec3> GetCenter()
		{
			return Model.Center;
		}


		private void SetCenter(vec3 value)
		{
			Model.Center = value;
			// The view model receives the whole transform, rebuilt from the new center.
			m_ViewModel.SetTransform(Model.GetTransform());
		}


		private double GetDistanceAtFullVolume()
		{
			return m_SelectedDefinition.DistanceAtFullVolume;
		}


		private vec3 GetCenter2()
		{
			return Model.Center.Value;
		}


		private double GetDistanceAtZeroVolume()
		{
			return m_SelectedDefinition.DistanceAtZeroVolume;
		}


		private vec3 GetCenter3()
		{
			return Model.Center.Value;
		}


		private void DrawMinimumVolumeCircle(Canvas canvas, Func<vec3, dvec3> transformPoint)
		{
			// The symbol mesh is triangulated and filled in translucent yellow (alpha 35 of 255).
			vec3[] points = m_MeshExporter.Triangulate(m_MeshExporter.GetSymbolMesh(m_SelectedDefinition));
			canvas.SetDrawingColor(ColorFactory.Create(255, 255, 0, 35));
			canvas.DrawTriangles(points.Select(transformPoint).ToArray());
		}


		private void DrawFullVolumeCircle(Canvas canvas, Func<vec3, dvec3> transformPoint)
		{
			// A 32-point polygon with the full-volume distance as its radius, in translucent red.
			vec3[] points = MeshFactory.CreateCirclePoints(UnitConverter.ToModelDistance(m_SelectedDefinition.DistanceAtFullVolume), 32);
			canvas.SetDrawingColor(ColorFactory.Create(255, 0, 0, 35));
			canvas.DrawPolygon(points.Select(transformPoint).ToArray());
		}


		private void DrawFalloffRing(Canvas canvas, Func<vec3, dvec3> transformPoint)
		{
			// The ring spans from the full-volume radius out to the zero-volume radius, again in
			// 32 segments.
			vec3[] points = MeshFactory.CreateAnnulusTriangles(
				UnitConverter.ToModelDistance(m_SelectedDefinition.DistanceAtFullVolume),
				UnitConverter.ToModelDistance(m_SelectedDefinition.DistanceAtZeroVolume), 32);
			canvas.SetDrawingColor(ColorFactory.Create(0, 255, 0, 35));
			canvas.DrawTriangles(points.Select(transformPoint).ToArray());
		}


		private readonly SoundXmlSerializer m_Definitions;
		private readonly ExportTarget m_ExportTarget;
		private readonly ISoundEditor m_ViewModel;
		private readonly MeshExporter m_MeshExporter;
		/// <summary>
		/// Null until UpdateFromSelection loads it from an entity or the view-model handler stores
		/// a clone.
		/// </summary>
		private SketchupSound m_SelectedDefinition;
		private readonly CenterTransform m_Model = new CenterTransform();
	}
}
