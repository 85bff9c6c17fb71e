/*
 * Keeps a material editor view model's selected material in step with the active SketchUp model's
 * current material, and tracks the active view's aspect ratio. MaterialWatcher registers with the
 * tool host, then, for the starting model and each replaced, added or refreshed one, attaches
 * itself as materials and document observer and pushes that model's current material into the view
 * model. Material callbacks set a change flag that gates later pushes. ShaderReference is an
 * immutable pair of definition id and source file.
 */
using System;
using System.ComponentModel;

namespace LightEditing
{
	public class MaterialWatcher : ISelectionHandler, IMaterialsObserver, IDocumentObserver
	{
		private readonly ToolHost mSketchupController;
		private readonly MaterialEditorViewModel mMaterialsModelProvider;
		/// <summary>
		/// Set when a changed material is the model's current one, or when the active model has no
		/// current material; only ResetMaterialFlag clears it.
		/// </summary>
		private bool mMaterialChanged;

		public MaterialWatcher(ToolHost sketchupController, MaterialEditorViewModel materialsModelProvider)
		{
			mSketchupController = sketchupController;
			mMaterialsModelProvider = materialsModelProvider;

			sketchupController.RegisterActiveModelAware(this);

			SetupNewModel(sketchupController.ActiveModel);
		}

		public void ReplaceModel(SketchupModel model) => SetupNewModel(model);

		public void AddModel(SketchupModel model) => SetupNewModel(model);

		public void RefreshModel(SketchupModel model) => SetupNewModel(model);

		public void ResetWatcher()
		{
		}

		public void OnMaterialAdded(IMaterial material)
		{
		}

		public void CheckCurrentMaterial(IMaterial material)
		{
			// The cast requires each material passed here to be a SketchupEntity. Static Equals
			// also treats two nulls as equal.
			if(Equals(material, ((SketchupEntity) material).Model.Materials.Current))
			{
				mMaterialChanged = true;
			}
		}

		public void FlagNullMaterial(IMaterial material)
		{
			if(mSketchupController.ActiveModel.Materials.Current == null)
			{
				mMaterialChanged = true;
			}
		}

		public void OnMaterialChanged(IMaterial material) => CheckCurrentMaterial(material);

		public void SelectMaterial(IMaterial material) => mMaterialsModelProvider.SetSelectedMaterial(material, true);

		private void SetupNewModel(SketchupModel model)
		{
			model.Materials.AddObserver(this);

			model.AddObserver(this);

			mMaterialsModelProvider.SetSelectedMaterial(model.Materials.Current, false);
		}

		public void OnMaterialsAdded(SketchupModel model) { }

		public void OnMaterialsRemoved(SketchupModel model) { }

		public void OnModelAttached(SketchupModel model) { }

		public void OnModelDetached(SketchupModel model) { }

		/// <summary>
		/// The flag is not cleared here, so every later current-change or selection event keeps
		/// pushing until ResetMaterialFlag runs.
		/// </summary>
		public void ApplyCurrentMaterial(SketchupModel model)
		{
			if(mMaterialChanged)
			{
				mMaterialsModelProvider.SetSelectedMaterial(model.Materials.Current, false);
			}
		}

		public void OnMaterialsCleared(SketchupModel model) { }

		public void OnMaterialCurrentChanged(SketchupModel model) => ApplyCurrentMaterial(model);

		public void ResetMaterialFlag(SketchupModel model) => mMaterialChanged = false;

		public void OnMaterialSelected(SketchupModel model) => ApplyCurrentMaterial(model);
	}

	public struct ShaderReference
	{
		private readonly ElementId mDefinitionID;
		private readonly string mSourceFile;

		public ShaderReference(ElementId definitionID, string sourceFile)
		{
			mDefinitionID = definitionID;
			mSourceFile = sourceFile;
		}

		public ElementId DefinitionId => this.mDefinitionID;

		public string SourceFile => this.mSourceFile;
	}

	public class AspectRatioTracker : ViewModelBase, IAspectSource, INotifyPropertyChanged
	{
		private double? mAspectRatio;

		public AspectRatioTracker(ToolHost sketchupController)
		{
			sketchupController.ScheduleIntervalCallback(() =>
			{
				var view = sketchupController.ActiveModel.ActiveView;
				// Casting to double keeps the fraction, e.g. 1920 by 1080 gives about 1.778
				// instead of 1. A zero height yields infinity or NaN, not an exception.
				this.AspectRatio = (double) view.Width / (double) view.Height;
			}, TimeSpan.FromSeconds(1));
		}

		public double? AspectRatio
		{
			get => this.mAspectRatio;
			set => this.SetValue(ref this.mAspectRatio, value);
		}
	}
}
