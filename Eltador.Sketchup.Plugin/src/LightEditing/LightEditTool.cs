/*
 * Connects a light editor to an interactive viewport tool. When the editor's edited light changes,
 * the tool gets a controller from the factory and installs that controller's child tools. Drawing
 * and bounds go to the current controller, while activation, commit and cancel go back to the
 * editor. Editor property changes drive the rest: a true IsToolActive pushes this tool, and new
 * light data either replaces the controller's data or rebuilds the controller when the type
 * differs.
 */
using System.Linq;

namespace LightEditing {
	public class LightEditTool : CompositeTool
	{
		private readonly LightSerializer lightSerializer;
		private readonly ILightEditor lightEditor;

		private readonly LightToolFactory toolFactory;

		/// <summary>
		/// Null when no light is being edited, in which case bounds are null and nothing is drawn.
		/// </summary>
		private ILightSource activeLight;

		public LightEditTool(
			ToolHost toolHost,
			LightSerializer serializer,
			IOperationQueue operationQueue,
			ILightEditor editor,
			ILogger logger,
			LightToolFactory factory
		) : base(toolHost, operationQueue, logger)
		{
			lightSerializer = serializer;
			lightEditor = editor;
			toolFactory = factory;

			lightEditor.PropertyChanged += OnEditorPropertyChanged;
		}

		protected override void OnActivate()
		{
			var editedLight = lightEditor.EditedLight;
			LoadLight(editedLight);
		}

		protected override void OnDeactivate(Canvas canvas)
		{
			lightEditor.IsToolActive = false;
		}

		protected override BoundsBuilder GetOwnBounds()
		{
			return activeLight?.CreateSnapshot();
		}

		protected override void OnDraw(Canvas canvas)
		{
			activeLight?.Initialize(canvas);
		}

		protected override void OnActiveChanged(bool active)
		{
			lightEditor.ChangeInProgress = active;

			// Leaving the active state with unsaved changes discards them rather than leaving the
			// editor mid-change.
			if (!active && lightEditor.HasUnsavedChanges)
			{
				lightEditor.Cancel();
			}
		}

		protected override void OnOperationComplete()
		{
			lightEditor.IsToolActive = true;
		}

		protected override void EndActiveTool()
		{
			lightEditor.Commit();
		}

		protected override void OnViewRefreshed()
		{
			// Pushes the controller's current data and placement transform back into the editor,
			// so a light must be loaded here.
			lightEditor.UpdateLight(
				activeLight.LightData,
				activeLight.LightSettings.GetTransform()
			);
		}

		protected override void OnMouseDownDefault(
			int flags,
			int x,
			int y,
			Canvas canvas
		)
		{
			var picked = canvas.PickInstance(x, y);

			// Only instances whose definition deserializes to a light are selected; other picks
			// are ignored.
			if (picked != null && lightSerializer.LoadFromEntity(picked.Definition) != null)
			{
				Sketchup.ActiveModel.Selection.Set((SketchupEntity)picked);
				canvas.Invalidate();
			}
		}

		private void OnEditorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(lightEditor.EditedLight):
				{
					var editedLight = lightEditor.EditedLight;
					LoadLight(editedLight);
					break;
				}
				case nameof(lightEditor.IsToolActive):
					if (lightEditor.IsToolActive)
					{
						Sketchup.ActiveModel.PushTool(this);
					}
					break;
				case nameof(lightEditor.LightData):
					if (lightEditor.IsToolActive)
					{
						if (lightEditor.LightData != null)
						{
							// If the type is the same, the existing controller can take a clone
							// and only a redraw is needed. A different type needs a different
							// controller from the factory, so the light is reloaded.
							if (activeLight.LightData.GetType() ==
								lightEditor.LightData.GetType())
							{
								activeLight.LightData =
									lightEditor.LightData.Clone();
								Sketchup.ActiveModel.ActiveView.Invalidate();
							}
							else
							{
								var editedLight = lightEditor.EditedLight;
								LoadLight(editedLight);
							}
						}
					}
					break;
			}
		}

		private void LoadLight(ComponentInstance instance)
		{
			if (instance == null)
			{
				activeLight = null;
				// The empty array clears the child tools left from the previous light.
				SetChildTools(new InteractionTool[0]);
			}
			else
			{
				activeLight =
					toolFactory.CreateController(instance);

				var extensions = activeLight.EnumerateChildren()
					.ToArray();

				SetChildTools(extensions);

				foreach (var extension in extensions)
				{
					// Releasing any child tool cancels the editor's pending change.
					extension.Released += OnChildToolReleased;
				}
			}
		}

		private void OnChildToolReleased(object sender, System.EventArgs args)
		{
			lightEditor.Cancel();
		}
	}
}
