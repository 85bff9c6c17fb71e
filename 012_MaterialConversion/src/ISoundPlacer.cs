/*
 * Walks a Revit 3D view as an IExportContext and turns what it visits into element definitions,
 * instances, materials and decals in the PaintingDocument scene. Revit calls the Begin/End
 * callbacks in nested order. Each Begin pushes a TraversalFrame and the matching End pops it,
 * builds a definition if anything was added, and stores it in the scene at the outermost level or
 * in the parent frame otherwise. The material from OnMaterial, the decals and the face from
 * OnFaceBegin are kept in fields and applied to the meshes that OnPolymesh receives afterwards.
 * Inside a link, ids are paired with the link instance id, and the definition cache and progress
 * tracker are switched to that link.
 */
using Autodesk.Revit.DB;
using GlmSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Material = Autodesk.Revit.DB.Material;

namespace MaterialConversion
{
	public class ISoundPlacer : IExportContext
	{
		/// <summary>
		/// Set by HandleExceptions whenever a callback fails, so the caller can rethrow the failure
		/// with its original stack trace after the export stops.
		/// </summary>
		public ExceptionDispatchInfo InnerException { get; private set; }

		/// <summary>
		/// Subscriptions go straight to the progress tracker's ProgressChanged, so handlers run
		/// when OnElementEnd calls ReportElement.
		/// </summary>
		public event EventHandler<ProgressTracker.ProgressEventArgs> ItemCached
		{
			add
			{
				m_ProgressTracker.ProgressChanged += value;
			}
			remove
			{
				m_ProgressTracker.ProgressChanged -= value;
			}
		}

		/// <summary>
		/// The view supplies the host document and is handed to the definition cache and progress
		/// tracker; the element collector is used only by the progress tracker.
		/// </summary>
		public ISoundPlacer(View3D view, PaintingDocument scene, MaterialConverter materialConverter, PhotometricLightConverter lightConverter, SoundParameterReader soundParameterReader, ApplicationContext assetExporter, FamilyAssetReader familyAssetReader, CancellationToken cancellationToken, Logger logger, ElementCollector elementCollector)
		{
			m_Scene = scene;
			m_MaterialExporter = materialConverter;
			m_LightExporter = lightConverter;
			m_SoundParameterReader = soundParameterReader;
			m_AssetExporter = assetExporter;
			m_FamilyAssetReader = familyAssetReader;
			m_CancellationToken = cancellationToken;
			m_Logger = logger;

			m_Document = view.Document;
			m_InstanceDefinitionCache = new InstanceDefinitionCache(view, logger);
			m_ProgressTracker = new ProgressTracker(view, elementCollector);
		}

		#region IExportContext implementation

		public bool Start()
		{
			return true;
		}

		public void Finish()
		{
		}

		/// <summary>
		/// Revit polls this during the export, so cancelling the token ends the traversal.
		/// </summary>
		public bool IsCanceled()
		{
			return m_CancellationToken.IsCancellationRequested;
		}

		/// <summary>
		/// Lookups resolve in the host document until OnLinkBegin switches to a linked one.
		/// </summary>
		public RenderNodeAction OnViewBegin(ViewNode node)
		{
			m_CurrentDocument = m_Document;
			return RenderNodeAction.Proceed;
		}

		public void OnViewEnd(ElementId elementId)
		{
			/* no op */
		}

		/// <summary>
		/// The frame is pushed before any return so the unconditional Pop in OnElementEnd stays
		/// paired with this call even when the element is skipped.
		/// </summary>
		public RenderNodeAction OnElementBegin(ElementId elementId)
		{
			try
			{
				m_MeshNodeFactories.Push(new TraversalFrame());

				// Elements already in the scene are skipped, so an element is converted once.
				// Inside a link the key includes the link id, so the same element id in two links
				// gives two keys.
				var exportElementId = GetExportElementId(elementId);

				if (m_Scene.Elements.ContainsKey(exportElementId))
				{
					return RenderNodeAction.Skip;
				}

				m_CurrentElement = m_CurrentDocument.GetElement(elementId);

				if (IsLevel(m_CurrentElement))
				{
					return RenderNodeAction.Skip;
				}

				if (SkipElement(m_CurrentElement))
				{
					return RenderNodeAction.Skip;
				}

				// The sound instance goes into this element's own frame and its geometry is
				// skipped; OnElementEnd then sees a modified frame and builds a definition that
				// holds only the sound.
				if (TryCreateSoundInstance(m_CurrentElement, out ElementInstance soundInstance))
				{
					m_MeshNodeFactories.Peek().Add(soundInstance);
					return RenderNodeAction.Skip;
				}

				return RenderNodeAction.Proceed;
			}
			catch (Exception e)
			{
				HandleExceptions(e);
				throw;
			}
		}

		/// <summary>
		/// Returns true for annotation-category elements and for elements whose parameter map
		/// contains the parameter named by the resource string; OnElementBegin skips both.
		/// </summary>
		private static bool IsLevel(Autodesk.Revit.DB.Element element)
		{
			var category = element.Category;

			if (category != null && category.CategoryType == CategoryType.Annotation)
				return true;

			if (element.ParametersMap != null && element.ParametersMap.Contains(StringResources.ReadString(5355)))
				return true;

			return false;
		}

		/// <summary>
		/// Pops the element's frame and builds a definition only if something was added to it. With
		/// an empty stack the element is top level and is stored in the scene. Inside a link the
		/// link's frame is still on the stack, so the element becomes an identity-transformed
		/// sub-instance of the link. Progress is reported for every element, including skipped
		/// ones.
		/// </summary>
		public void OnElementEnd(ElementId elementId)
		{
			try
			{
				var meshNodeFactory = m_MeshNodeFactories.Pop();

				if (meshNodeFactory.IsNodeModified)
				{
					var eltadorElement = meshNodeFactory.BuildDefinition();
					eltadorElement.Id = GetExportElementId(elementId);
					eltadorElement.FamilyClass = CategoryMapper.GetCategoryGroup(m_CurrentElement.Category);

					if (TryCastToFamilyInstance(m_CurrentElement, out FamilyInstance familyInstance))
					{
						SetElementMetadata(familyInstance, eltadorElement);
					}

					if (m_MeshNodeFactories.Count == 0)
					{
						m_Scene.Elements[eltadorElement.Id] = eltadorElement;
					}
					else
					{
						var renderNodeInstance = new ElementInstance
						{
							Id = eltadorElement.Id,
							Definition = eltadorElement,
							IsLayerVisible = true,
							IsVisible = true,
							Transformation = dmat4.Identity
						};

						// Add the element as a sub-element, since it's nested in another element
						m_MeshNodeFactories.Peek().Add(renderNodeInstance);
					}
				}

				m_ProgressTracker.ReportElement(elementId);
			}
			catch (Exception e)
			{
				HandleExceptions(e);
				throw;
			}
		}

		/// <summary>
		/// True only for a FamilyInstance that has a family name parameter; the out value is null
		/// in every other case.
		/// </summary>
		private bool TryCastToFamilyInstance(Autodesk.Revit.DB.Element element, out FamilyInstance familyInstance)
		{
			familyInstance = element as FamilyInstance;

			if (familyInstance != null && element.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM) != null)
				return true;

			familyInstance = null;
			return false;
		}

		/// <summary>
		/// For model content, the geometry is moved back by the inverse of the instance transform,
		/// so the size is the extent in the instance's own space. For example, a local box from
		/// (0,0,0) to (2,1,3) gives BbSize (2,1,3) however the instance is rotated. Other content
		/// has fitting turned off throughout its tree.
		/// </summary>
		private void SetElementMetadata(FamilyInstance familyInstance, ElementDefinition eltadorElement)
		{
			var rpcContent = eltadorElement.Content as ModelContent;

			if (rpcContent != null)
			{
				var boundingBox = familyInstance.get_Geometry(new Autodesk.Revit.DB.Options()).GetTransformed(familyInstance.GetTransform().Inverse).GetBoundingBox();

				var bbSize = XYZExtensions.ToVec3d(boundingBox.Max) - XYZExtensions.ToVec3d(boundingBox.Min);

				rpcContent.BbSize = (vec3)bbSize;
			}
			else
			{
				DisableFitAabb(eltadorElement);
			}
		}

		/// <summary>
		/// Depth first: clears FitAabb on this definition's model content and then on every nested
		/// sub-instance definition.
		/// </summary>
		internal static void DisableFitAabb(ElementDefinition eltadorElement)
		{
			var content = eltadorElement.Content as ModelContent;
			if (content != null)
			{
				content.FitAabb = false;
			}

			foreach (var subInstance in eltadorElement.SubInstances)
			{
				DisableFitAabb(subInstance.Definition);
			}
		}

		/// <summary>
		/// If the symbol maps to a family asset, one asset instance is added to the parent. A frame
		/// and a null definition are still pushed so the pops in OnInstanceEnd stay paired. Since
		/// the children are skipped, that frame stays unmodified and OnInstanceEnd returns before
		/// touching the null. Otherwise the cache builds a definition for the symbol.
		/// </summary>
		public RenderNodeAction OnInstanceBegin(InstanceNode node)
		{
			try
			{
				ElementInstance renderNodeInstance;
				if (TryGetFamilyInstanceAsRenderNode(node, out renderNodeInstance))
				{
					m_MeshNodeFactories.Peek().Add(renderNodeInstance);

					m_MeshNodeFactories.Push(new TraversalFrame());
					m_CurrentElements.Push(null);

					return RenderNodeAction.Skip;
				}

				var symbolId = node.GetSymbolId();

				ElementDefinition element = m_InstanceDefinitionCache.CreateAIsFromDescription(m_CurrentElement, symbolId, out bool successful);

				// When the cache succeeds, the instance is added now and the children are skipped.
				// When it fails, the children proceed and their geometry collects in the frame
				// pushed below.
				if (successful)
				{
					if (TryGetTransform(node.GetTransform(), out dmat4 transformation))
					{
						var renderNode = new ElementInstance
						{
							Id = new ElementKey(Guid.NewGuid()),
							Definition = element,
							IsLayerVisible = true,
							IsVisible = true,
							Transformation = transformation
						};

						m_MeshNodeFactories.Peek().Add(renderNode);
					}
				}

				m_MeshNodeFactories.Push(new TraversalFrame());
				m_CurrentElements.Push(element);

				return successful ? RenderNodeAction.Skip : RenderNodeAction.Proceed;
			}
			catch (Exception e)
			{
				HandleExceptions(e);
				throw;
			}
		}

		/// <summary>
		/// Both stacks are popped together. Only a frame that gained content is used: the
		/// definition pushed in OnInstanceBegin gets the symbol's category group and the frame's
		/// modifiers, and it is added to the parent with the node's transform.
		/// </summary>
		public void OnInstanceEnd(InstanceNode node)
		{
			try
			{
				var meshNodeFactory = m_MeshNodeFactories.Pop();

				var currentElement = m_CurrentElements.Pop();

				if (!meshNodeFactory.IsNodeModified)
				{
					return;
				}

				var correspondingElement = m_CurrentDocument.GetElement(node.GetSymbolId());

				if (correspondingElement != null)
				{
					currentElement.FamilyClass = CategoryMapper.GetCategoryGroup(correspondingElement.Category);
				}
				else
				{
					Log2.AddError(m_Logger, string.Format(StringResources.ReadString(5396), m_CurrentElement.Id));
				}

				if (TryGetTransform(node.GetTransform(), out dmat4 transformation))
				{
					meshNodeFactory.BuildInstanceModifiers(currentElement);

					var renderNode = new ElementInstance
					{
						Id = new ElementKey(Guid.NewGuid()),
						Definition = currentElement,
						IsLayerVisible = true,
						IsVisible = true,
						Transformation = transformation
					};

					m_MeshNodeFactories.Peek().Add(renderNode);
				}
			}
			catch (Exception e)
			{
				HandleExceptions(e);
				throw;
			}
		}

		/// <summary>
		/// The link instance is the current element, set by the enclosing OnElementBegin. From here
		/// on, lookups use the linked document and export ids carry the link id.
		/// </summary>
		public RenderNodeAction OnLinkBegin(LinkNode node)
		{
			try
			{
				m_CurrentDocument = node.GetDocument();
				m_CurrentRevitLink = m_CurrentElement as RevitLinkInstance;

				m_MeshNodeFactories.Push(new TraversalFrame());

				m_InstanceDefinitionCache.StartLink(m_CurrentRevitLink);
				m_ProgressTracker.StartLink(m_CurrentRevitLink);

				return RenderNodeAction.Proceed;
			}
			catch (Exception e)
			{
				HandleExceptions(e);
				throw;
			}
		}

		/// <summary>
		/// Collected link content is built into a definition, wrapped in an instance carrying the
		/// link transform, and placed under a wrapper definition keyed by the link instance id at
		/// the top level of the scene.
		/// </summary>
		public void OnLinkEnd(LinkNode node)
		{
			try
			{
				var meshNodeFactory = m_MeshNodeFactories.Pop();
				if (meshNodeFactory.IsNodeModified)
				{
					var element = meshNodeFactory.BuildDefinition();
					element.Id = GetExportElementId(Autodesk.Revit.DB.ElementId.InvalidElementId);

					if (TryGetTransform(node.GetTransform(), out dmat4 transformation))
					{
						var renderNode = new ElementInstance { Definition = element, Id = GetExportElementId(Autodesk.Revit.DB.ElementId.InvalidElementId), IsLayerVisible = true, IsVisible = true, Transformation = transformation };
						var linkedFileWrapperElement = new ElementDefinition { Id = new ElementKey(m_CurrentRevitLink.Id) };

						linkedFileWrapperElement.SubInstances = new ElementInstance[] { renderNode };

						m_Scene.Elements[linkedFileWrapperElement.Id] = linkedFileWrapperElement;
					}
				}

				// Restores host state: the current element becomes the link instance again, and
				// the cache and tracker leave link mode.
				m_CurrentDocument = m_Document;
				m_CurrentElement = m_CurrentRevitLink;
				m_CurrentRevitLink = null;

				m_InstanceDefinitionCache.Reset();
				m_ProgressTracker.Reset();
			}
			catch (Exception e)
			{
				HandleExceptions(e);
				throw;
			}
		}

		/// <summary>
		/// The face is kept so OnPolymesh can decide whether the back side gets the material.
		/// </summary>
		public RenderNodeAction OnFaceBegin(FaceNode node)
		{
			try
			{
				var face = node.GetFace();

				m_CurrentFace = face;
				return RenderNodeAction.Proceed;
			}
			catch (Exception e)
			{
				HandleExceptions(e);
				throw;
			}
		}

		public void OnFaceEnd(FaceNode node)
		{
			// Meshes that arrive outside a face are then treated as two-sided.
			m_CurrentFace = null;
		}

		/// <summary>
		/// Each RPC gets fresh GUID keys for both its definition and its instance, so two
		/// placements of the same asset stay separate. If the transform cannot be converted,
		/// nothing is added.
		/// </summary>
		public void OnRPC(RPCNode node)
		{
			try
			{
				var revitAsset = m_AssetExporter.CreateTreeAssetDefinitionForRpc(node);

				var rpcContent = new ModelContent
				{
					Guid = revitAsset.Guid.Substring(4),
					HeightInFeet = ParameterTreeExtensions.ReadFloatValue(revitAsset)
				};

				if (!TryGetTransform(node.GetTransform(), out dmat4 transformation))
				{
					return;
				}

				var rpcDefinition = new ElementDefinition
				{
					Id = new ElementKey(Guid.NewGuid()),
					Content = rpcContent
				};

				var renderNode = new ElementInstance
				{
					Definition = rpcDefinition,
					Id = new ElementKey(Guid.NewGuid()),
					IsVisible = true,
					IsLayerVisible = true,
					Transformation = transformation
				};

				m_MeshNodeFactories.Peek().Add(renderNode);
			}
			catch (Exception e)
			{
				HandleExceptions(e);
				throw;
			}
		}

		public void OnLight(LightNode node)
		{
			try
			{
				var revitAsset = m_LightExporter.ConvertLightNode(node);

				var meshNodeFactory = m_MeshNodeFactories.Peek();

				// The light key is the current number of sub-instances in the frame; for example,
				// with three already present the key is 3.
				var lightId = new ElementKey(new ValueHolder<int>(meshNodeFactory.BuildDefinition().SubInstances.Length));

				var lightRenderNodeDefinition = new ElementDefinition
				{
					Id = lightId,
					SubInstances = new ElementInstance[0],
					Content = revitAsset
				};

				if (!TryGetTransform(node.GetTransform(), out dmat4 transformation))
				{
					return;
				}

				// The orientation matrix is multiplied on the right, so it acts in the light's own
				// space before the node transform places it.
				var renderNode = new ElementInstance
				{
					Id = lightId,
					Definition = lightRenderNodeDefinition,
					Transformation = transformation * PhotometricLightConverter.OrientationMatrix,
					IsVisible = true,
					IsLayerVisible = true
				};

				meshNodeFactory.Add(renderNode);
			}
			catch (Exception e)
			{
				HandleExceptions(e);
				throw;
			}
		}

		public void OnDaylightPortal(DaylightPortalNode node)
		{
			/* no op */
		}

		/// <summary>
		/// Sets the decals and material key that the following polymeshes use. Each material key is
		/// converted only once.
		/// </summary>
		public void OnMaterial(MaterialNode node)
		{
			try
			{
				if (node.HasOverriddenAppearance)
				{
					CreateRevitDecalsForMaterialNode(node);
				}
				else
					m_Decals = null;

				var materialId = node.MaterialId;
				if (materialId == Autodesk.Revit.DB.ElementId.InvalidElementId)
				{
					m_MaterialId = ElementKey.Empty;
					return;
				}

				m_MaterialId = GetExportElementId(materialId);

				if (m_Scene.Materials.ContainsKey(m_MaterialId))
				{
					return;
				}

				var revitMaterial = m_CurrentDocument.GetElement(materialId) as Material;

				if (revitMaterial != null)
				{
					var materialDefinition = m_MaterialExporter.ConvertMaterial(revitMaterial, node);
					m_Scene.Materials[m_MaterialId] = materialDefinition;
				}
				else
				{
					// A missing Material leaves meshes without material. The error is logged once
					// per pair of link id and material id, and the link id is null for the host.
					m_MaterialId = ElementKey.Empty;

					if (m_QueuedRevitLinkNodes.Add(Tuple.Create(m_CurrentRevitLink?.Id, materialId)))
					{
						// Display an error message once for each <RevitLinkId, MaterialId> pair 
						// so that we don't flood the user with non-critical stuff
						if (m_CurrentRevitLink != null)
						{
							Log2.AddError(m_Logger, string.Format(StringResources.ReadString(5497), materialId, m_CurrentRevitLink.Id, m_CurrentDocument.Title));
						}
						else
						{
							Log2.AddError(m_Logger, string.Format(StringResources.ReadString(5598), materialId));
						}
					}
				}
			}
			catch (Exception e)
			{
				HandleExceptions(e);
				throw;
			}
		}

		/// <summary>
		/// Converts the node's overridden appearance into placed materials and makes one decal from
		/// each.
		/// </summary>
		private void CreateRevitDecalsForMaterialNode(MaterialNode node)
		{
			var revitAsset = m_AssetExporter.CreateTreeAssetDefinitionForMaterial(node);
			var materialCollection = m_MaterialExporter.ConvertAll(revitAsset, m_CurrentDocument);

			m_Decals = materialCollection
						.Select(CreateDecal)
						.ToArray();
		}

		/// <summary>
		/// Builds polymesh topology and finishes exporting this face.
		/// </summary>
		/// <param name="node">Polymesh topology node</param>
		public void OnPolymesh(PolymeshTopology node)
		{
			// The front always gets the current material. The back gets it too when there is no
			// current face or the face is two-sided; otherwise the back has NoMaterial.
			try
			{
				var meshDefinition = SceneExporter.BuildMesh(node);
				meshDefinition.MaterialFront = m_MaterialId;
				if (m_CurrentFace == null)
				{
					meshDefinition.MaterialBack = m_MaterialId;
				}
				else if (m_CurrentFace.IsTwoSided)
				{
					meshDefinition.MaterialBack = m_MaterialId;
				}
				else
				{
					meshDefinition.MaterialBack = ElementKey.NoMaterial;
				}
				meshDefinition.Decals = m_Decals;
				m_MeshNodeFactories.Peek().Add(meshDefinition);
			}
			catch (Exception e)
			{
				HandleExceptions(e);
				throw;
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Only captures and reports; every caller rethrows afterwards.
		/// </summary>
		void HandleExceptions(Exception e)
		{
			InnerException = ExceptionDispatchInfo.Capture(e);
			Log2.ReportMessage(m_Logger, StringResources.ReadString(5707) + GetElementInformationForReporting());
		}

		private string GetElementInformationForReporting()
		{
			if (m_CurrentElement == null)
			{
				return StringResources.ReadString(5770);
			}

			return string.Format(StringResources.ReadString(5793), m_CurrentElement.Id, m_CurrentElement.Name, m_CurrentElement.Category?.Name);
		}

		/// <summary>
		/// The material key comes from the type id of the placed element. The material is written
		/// to the scene on every call, and the decal is recorded in the scene only for
		/// host-document elements.
		/// </summary>
		private Decal CreateDecal(PlacedMaterial placedMaterial)
		{
			var typeId = m_CurrentDocument.GetElement(placedMaterial.Id).GetTypeId();
			var materialKey = GetExportElementId(typeId);

			var decal = new Decal
			{
				Material = materialKey,
				Position = placedMaterial.Position,
			};

			m_Scene.Materials[materialKey] = placedMaterial.Material;

			if (m_CurrentRevitLink == null)
			{
				m_Scene.Decals.Add(placedMaterial.Id, typeId, m_CurrentElement.Id);
			}

			return decal;
		}

		/// <summary>
		/// For example, id 42 gives ElementKey(42) in the host, and a key built from the link id
		/// and 42 inside a link.
		/// </summary>
		private ElementKey GetExportElementId(ElementId id)
		{
			if (m_CurrentRevitLink != null)
				return new ElementKey(new LinkedElementKey(m_CurrentRevitLink.Id, id));

			return new ElementKey(id);
		}

		private static bool SkipElement(Autodesk.Revit.DB.Element element)
		{
			if (element is FamilyInstance familyInstance && familyInstance.Symbol.Family.Name == StringResources.ReadString(5643))
				return true;
			return false;
		}

		/// <summary>
		/// Applies only when the symbol name matches the resource string and sound parameters were
		/// read. The key comes from the symbol id, so every instance of one symbol shares it. In
		/// any other case the element's geometry is exported normally.
		/// </summary>
		private bool TryCreateSoundInstance(Autodesk.Revit.DB.Element element, out ElementInstance soundInstance)
		{
			soundInstance = null;

			if (element is FamilyInstance familyInstance && familyInstance.Symbol.Name == StringResources.ReadString(5670))
			{
				var soundSettings = m_SoundParameterReader.ReadSoundParameters(m_CurrentDocument, element.ParametersMap);

				if (soundSettings != null)
				{
					if (!TryGetTransform(familyInstance.GetTransform(), out var transform))
						return false;

					var id = GetExportElementId(familyInstance.Symbol.Id);

					var soundDefinition = new ElementDefinition
					{
						Id = id,
						SubInstances = new ElementInstance[0],
						Content = soundSettings
					};

					soundInstance = new ElementInstance
					{
						Id = id,
						Definition = soundDefinition,
						IsLayerVisible = true,
						IsVisible = true,
						Transformation = transform
					};

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns false when the symbol is not a FamilySymbol, has no asset, or its transform
		/// fails. A HandFlipped instance is mirrored in X and a FacingFlipped one in Y before the
		/// reader builds the final transform.
		/// </summary>
		private bool TryGetFamilyInstanceAsRenderNode(InstanceNode node, out ElementInstance renderNode)
		{
			renderNode = null;

			var groupId = node.GetSymbolId();
			var groupElement = m_CurrentDocument.GetElement(groupId) as FamilySymbol;

			if (groupElement != null)
			{
				if (m_FamilyAssetReader.TryReadAssetId(groupElement, out var treeAssetDefinition))
				{
					if (!TryGetTransform(node.GetTransform(), out var transform))
						return false;

					if (m_CurrentElement is FamilyInstance fi)
					{
						if (fi.HandFlipped)
						{
							transform *= dmat4.Scale(-1, 1, 1);
						}
						if (fi.FacingFlipped)
						{
							transform *= dmat4.Scale(1, -1, 1);
						}
					}

					var id = new ElementKey(Guid.NewGuid());

					var aisCategoryDefinition = new ElementDefinition
					{
						Id = id,
						Content = new AssetContent(treeAssetDefinition.Item1, treeAssetDefinition.Item2)
					};

					renderNode = new ElementInstance
					{
						Id = id,
						Definition = aisCategoryDefinition,
						IsLayerVisible = true,
						IsVisible = true,
						Transformation = m_FamilyAssetReader.BuildTransform(transform, groupElement, m_CurrentElement)
					};

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A conversion failure is logged and returns false with a default matrix, and each caller
		/// then drops the item.
		/// </summary>
		private bool TryGetTransform(Autodesk.Revit.DB.Transform transform, out dmat4 output)
		{
			output = default;

			try
			{
				output = TransformExtensions.ToMatrix4d(transform);

				return true;
			}
			catch (Exception e)
			{
				Log2.ReportError(m_Logger, e, StringResources.ReadString(5707) + GetElementInformationForReporting(), LogLevel.Error);
			}

			return false;
		}

		/// <summary>
		/// Switches between the host document and a linked document.
		/// </summary>
		private Document m_CurrentDocument;
		private Autodesk.Revit.DB.Face m_CurrentFace;
		private Autodesk.Revit.DB.Element m_CurrentElement;
		private RevitLinkInstance m_CurrentRevitLink;
		/// <summary>
		/// Null when the current material node has no overridden appearance.
		/// </summary>
		private Decal[] m_Decals;
		private ElementKey m_MaterialId;

		private readonly Document m_Document;
		private readonly PaintingDocument m_Scene;
		private readonly Logger m_Logger;
		private readonly ApplicationContext m_AssetExporter;
		private readonly MaterialConverter m_MaterialExporter;
		private readonly PhotometricLightConverter m_LightExporter;
		private readonly SoundParameterReader m_SoundParameterReader;
		private readonly FamilyAssetReader m_FamilyAssetReader;
		private readonly InstanceDefinitionCache m_InstanceDefinitionCache;
		private readonly CancellationToken m_CancellationToken;
		private readonly ProgressTracker m_ProgressTracker;

		/// <summary>
		/// One frame per open element, instance or link; each callback adds its results to the top
		/// frame.
		/// </summary>
		private readonly Stack<TraversalFrame> m_MeshNodeFactories = new Stack<TraversalFrame>();
		/// <summary>
		/// Kept in step with the instance frames: one entry for each OnInstanceBegin.
		/// </summary>
		private readonly Stack<ElementDefinition> m_CurrentElements = new Stack<ElementDefinition>();
		private readonly HashSet<Tuple<ElementId, ElementId>> m_QueuedRevitLinkNodes = new HashSet<Tuple<ElementId, ElementId>>();

		#endregion
	}
}
