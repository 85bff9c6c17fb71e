/*
 * Receives Revit's export callbacks for a 3D view and turns the walked geometry into a DecalScene
 * of component definitions, instances, materials and decals. Each element, instance and link opens
 * an ExportBuilder on the builders stack. Meshes, lights, RPC assets and proxies are added to the
 * top builder. The matching end callback pops that builder and either stores its result in
 * scene.Elements or adds it as a sub-instance of the builder below. Shared cursor fields hold the
 * current document, element, link, face, material and decals, so OnPolymesh depends on the
 * OnMaterial and OnFaceBegin calls made before it. Every callback failure is logged, captured into
 * InnerException and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Autodesk.Revit.DB;
using GlmSharp;

namespace App
{
	public class SceneExportContext : IExportContext
	{
		private readonly DecalScene scene;
		private readonly CancellationToken cancellationToken;
		private readonly ILogger2 logger;
		private readonly Document mainDocument;
		private readonly MaterialConverter materialConverter;
		private readonly MaterialSelection materialSelection;
		private readonly LightNodeConverter lightConverter;
		private readonly FamilyLookup familyLookup;
		private readonly PageCache pageCache;
		private readonly MaterialFinder materialFinder;
		private readonly AssetPlacementController assetPlacement;
		private readonly LinkedViewExporter linkedViewExporter;
		private readonly ExportEvents exportEvents;
		/// <summary>
		/// One builder for each open element, instance or link callback. Geometry always goes into
		/// the top one, and each end callback pops exactly the builder its begin pushed.
		/// </summary>
		private readonly Stack<ExportBuilder> builders = new Stack<ExportBuilder>();
		/// <summary>
		/// Kept in step with builders by the instance callbacks only: each OnInstanceBegin pushes
		/// one entry, and the matching OnInstanceEnd pops it together with its builder.
		/// </summary>
		private readonly Stack<ComponentDefinition> definitions = new Stack<ComponentDefinition>();
		/// <summary>
		/// Pairs of (link id or null, material id) that have already produced a warning. The same
		/// missing material is therefore logged once per host or link rather than once per mesh.
		/// </summary>
		private readonly HashSet<Tuple<ElementId, ElementId>> reportedMissingMaterials = new HashSet<Tuple<ElementId, ElementId>>();
		private Document currentDocument;
		private Element currentElement;
		private Face currentFace;
		private RevitLinkInstance currentLink;
		private ElementKey currentMaterial;
		private DecalInfo[] currentDecals;
		private ExceptionDispatchInfo innerException;

		public SceneExportContext(
			View3D view,
			DecalScene scene,
			MaterialConverter materialConverter,
			ExportSettings settings,
			LightNodeConverter lightConverter,
			FamilyLookup familyLookup,
			PageCache pageCache,
			MaterialFinder materialFinder,
			AssetPlacementController assetPlacement,
			CancellationToken cancellationToken,
			ILogger2 logger
		)
		{
			this.scene = scene;
			this.materialConverter = materialConverter;
			// The material selection is read once here, so changing the setting during an export
			// has no effect on it.
			materialSelection = settings.MaterialSelection.ActiveValue;
			this.lightConverter = lightConverter;
			this.familyLookup = familyLookup;
			this.pageCache = pageCache;
			this.materialFinder = materialFinder;
			this.assetPlacement = assetPlacement;
			this.cancellationToken = cancellationToken;
			this.logger = logger;
			mainDocument = view.Document;
			linkedViewExporter = new LinkedViewExporter(view, logger);
			exportEvents = new ExportEvents(view);
		}

		/// <summary>
		/// Forwards subscriptions straight to exportEvents, so progress is raised by that object
		/// and not by this class.
		/// </summary>
		public event EventHandler<ExportEvents.ExportProgressEventArgs> ProgressChanged
		{
			add => exportEvents.ProgressChanged += value;
			remove => exportEvents.ProgressChanged -= value;
		}

		public event EventHandler ViewEnded;

		/// <summary>
		/// Set by ReportException before a callback rethrows, so the caller can inspect or rethrow
		/// the first captured failure with its original stack.
		/// </summary>
		public ExceptionDispatchInfo InnerException
		{
			get => innerException;
			private set => innerException = value;
		}

		public bool Start()
		{
			return true;
		}

		public void Finish()
		{
		}

		public bool IsCanceled()
		{
			return cancellationToken.IsCancellationRequested;
		}

		public RenderNodeAction OnViewBegin(ViewNode node)
		{
			// Each view begins in the host document. OnLinkBegin later switches to a linked
			// document and OnLinkEnd switches back.
			currentDocument = mainDocument;
			return RenderNodeAction.Proceed;
		}

		public void OnViewEnd(ElementId elementId)
		{
			try
			{
				ViewEnded?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception e)
			{
				ReportException(e);
				throw;
			}
		}

		public RenderNodeAction OnElementBegin(ElementId elementId)
		{
			try
			{
				// The builder is pushed before any early return. Every path therefore leaves
				// exactly one entry for OnElementEnd to pop.
				builders.Push(new ExportBuilder());
				var key = CreateKey(elementId);
				// An element whose key is already in scene.Elements is not exported a second time.
				// Because the key is link-qualified, the same id inside a different link still
				// counts as new.
				if (scene.Elements.ContainsKey(key))
				{
					return RenderNodeAction.Skip;
				}

				currentElement = currentDocument.GetElement(elementId);
				if (IsAnnotation(currentElement))
				{
					return RenderNodeAction.Skip;
				}

				if (IsCameraFamily(currentElement))
				{
					return RenderNodeAction.Skip;
				}

				ComponentInstance instance;
				// A recognised proxy family is stored as a single content instance. Skipping it
				// means its own geometry is never tessellated.
				if (TryCreateFamilyProxy(currentElement, out instance))
				{
					builders.Peek().AddSubInstance(instance);
					return RenderNodeAction.Skip;
				}

				return RenderNodeAction.Proceed;
			}
			catch (Exception e)
			{
				ReportException(e);
				throw;
			}
		}

		private bool IsAnnotation(Element element)
		{
			Category category = element.Category;
			if (category == null)
			{
				return false;
			}

			return category.CategoryType == CategoryType.Annotation;
		}

		public void OnElementEnd(ElementId elementId)
		{
			try
			{
				// Once this builder is popped, a count of zero means the element sat at the top
				// level and goes into the scene. Otherwise it is nested, for example inside a
				// link, and becomes a sub-instance with an identity transform.
				var builder = builders.Pop();
				if (builder.HasContent)
				{
					ComponentDefinition definition = builder.CreateInstance();
					definition.Id = CreateKey(elementId);
					definition.FamilyClass = CategoryMapper.ToExportCategory(currentElement.Category);
					FamilyInstance familyInstance;
					// Only family instances that carry the room-bounding parameter get a bounding
					// size stamped onto their FamilyContent.
					if (TryGetRoomBoundingInstance(currentElement, out familyInstance))
					{
						ApplyBoundingSize(familyInstance, definition);
					}

					if (builders.Count == 0)
					{
						scene.Elements[definition.Id] = definition;
					}
					else
					{
						builders.Peek().AddSubInstance(new ComponentInstance
						{
							Id = definition.Id,
							Definition = definition,
							IsLayerVisible = true,
							IsVisible = true,
							Transformation = mat4.Identity
						});
					}
				}

				exportEvents.NotifyElementEnd(elementId);
			}
			catch (Exception e)
			{
				ReportException(e);
				throw;
			}
		}

		private bool TryGetRoomBoundingInstance(Element element, out FamilyInstance familyInstance)
		{
			if (element is FamilyInstance instance
				&& element.get_Parameter(BuiltInParameter.ELEM_ROOM_BOUNDING) != null)
			{
				familyInstance = instance;
				return true;
			}

			familyInstance = default(FamilyInstance);
			return false;
		}

		private void ApplyBoundingSize(FamilyInstance familyInstance, ComponentDefinition definition)
		{
			// Transforming the geometry by the inverse of the instance transform measures it in
			// the family's own axes, so rotation does not change the size. For example, a min of
			// (0,0,0) and a max of (2,1,3) gives a size of (2,1,3).
			var boundingBox =
				familyInstance.get_Geometry(new Options())
					.GetTransformed(familyInstance.GetTransform().Inverse)
					.GetBoundingBox();
			vec3 size = boundingBox.Max.ToVec3()
				- boundingBox.Min.ToVec3();
			SetBoundingSize(definition, size);
		}

		public RenderNodeAction OnInstanceBegin(InstanceNode node)
		{
			try
			{
				ComponentInstance instance;
				// An asset instance replaces the symbol's geometry. The extra builder and the null
				// definition keep both stacks balanced for OnInstanceEnd.
				if (TryCreateAssetInstance(node, out instance))
				{
					builders.Peek().AddSubInstance(instance);
					builders.Push(new ExportBuilder());
					definitions.Push(null);
					return RenderNodeAction.Skip;
				}

				ElementId symbolId = node.GetSymbolId();
				ComponentDefinition group;
				bool success;
				// When the linked-view exporter already holds a definition for this symbol, it is
				// placed with the node's transform and the geometry walk is skipped. The
				// definition is still pushed, so OnInstanceEnd pops a matching pair.
				group = linkedViewExporter.GetInstance(currentElement, symbolId, out success);
				if (success)
				{
					ComponentInstance groupInstance = new ComponentInstance
					{
						Id = new ElementKey(Guid.NewGuid()),
						Definition = @group,
						IsLayerVisible = true,
						IsVisible = true,
						Transformation = MatrixConverter.ToMat4(node.GetTransform())
					};
					builders.Peek().AddSubInstance(groupInstance);
				}

				builders.Push(new ExportBuilder());
				definitions.Push(group);
				return success ? RenderNodeAction.Skip : RenderNodeAction.Proceed;
			}
			catch (Exception e)
			{
				ReportException(e);
				throw;
			}
		}

		public void OnInstanceEnd(InstanceNode node)
		{
			try
			{
				var builder = builders.Pop();
				ComponentDefinition definition = definitions.Pop();
				// An instance that produced no geometry adds nothing. Its two stack entries have
				// already been removed.
				if (!builder.HasContent)
				{
					return;
				}

				var symbol = currentDocument.GetElement(node.GetSymbolId());
				definition.FamilyClass = CategoryMapper.ToExportCategory(symbol.Category);
				// Populate fills the definition taken from the definitions stack, and a new
				// instance places it with the node's transform in the parent builder.
				builder.Populate(definition);
				ComponentInstance instance = new ComponentInstance
				{
					Id = new ElementKey(Guid.NewGuid()),
					Definition = definition,
					IsLayerVisible = true,
					IsVisible = true,
					Transformation = MatrixConverter.ToMat4(node.GetTransform())
				};
				builders.Peek().AddSubInstance(instance);
			}
			catch (Exception e)
			{
				ReportException(e);
				throw;
			}
		}

		public RenderNodeAction OnLinkBegin(LinkNode node)
		{
			try
			{
				currentDocument = node.GetDocument();
				// At this point currentElement is the element whose OnElementBegin led into the
				// link. The cast yields null when that element is not a RevitLinkInstance.
				currentLink = currentElement as RevitLinkInstance;
				builders.Push(new ExportBuilder());
				linkedViewExporter.PushLink(currentLink);
				exportEvents.PushLink(currentLink);
				return RenderNodeAction.Proceed;
			}
			catch (Exception e)
			{
				ReportException(e);
				throw;
			}
		}

		public void OnLinkEnd(LinkNode node)
		{
			try
			{
				var builder = builders.Pop();
				if (builder.HasContent)
				{
					// Both keys are computed while currentLink is still set, so CreateKey
					// qualifies them with the link id. The inner definition carries the link
					// geometry, and the wrapper stored under the link instance's id places it with
					// the link transform.
					ComponentDefinition definition = builder.CreateInstance();
					definition.Id = CreateKey(ElementId.InvalidElementId);
					ComponentInstance linkInstance = new ComponentInstance
					{
						Definition = definition,
						Id = CreateKey(ElementId.InvalidElementId),
						IsLayerVisible = true,
						IsVisible = true,
						Transformation = MatrixConverter.ToMat4(node.GetTransform())
					};
					ComponentDefinition linkDefinition = new ComponentDefinition
					{
						Id = new ElementKey(currentLink.Id),
						SubInstances = new[]
						{
							linkInstance
						}
					};
					scene.Elements[linkDefinition.Id] = linkDefinition;
				}

				// Restores the host context. currentElement goes back to the link instance so that
				// later callbacks for that element, such as OnElementEnd, see it again.
				currentDocument = mainDocument;
				currentElement = currentLink;
				currentLink = null;
				linkedViewExporter.PopFrame();
				exportEvents.PopFrame();
			}
			catch (Exception e)
			{
				ReportException(e);
				throw;
			}
		}

		public RenderNodeAction OnFaceBegin(FaceNode node)
		{
			try
			{
				Face face = node.GetFace();
				currentFace = face;
				
				return RenderNodeAction.Proceed;
			}
			catch (Exception e)
			{
				ReportException(e);
				throw;
			}
		}

		public void OnFaceEnd(FaceNode node)
		{
			currentFace = null;
		}

		public void OnRPC(RPCNode node)
		{
			try
			{
				// A non-empty DisplayText means the page cache has a placement entry, so its fit,
				// rotation and replacement file name are copied. Otherwise those content fields
				// keep their defaults.
				AppearanceAsset asset = materialFinder.FindRpcAsset(node);
				PlacementSettings placement = pageCache.ResolveEntry(asset);
				FamilyContent content = new FamilyContent();
				if (!string.IsNullOrEmpty(placement.DisplayText))
				{
					content.FitAabb = placement.FitAabb;
					content.RandomRotation = placement.RandomRotation;
					content.ReplacedContentFilename = placement.DisplayText;
				}

				// The content Guid is the asset node identifier with its first four characters
				// removed. Identifiers that are mapped in the page cache are classed as
				// vegetation.
				content.Guid = ((AssetNode) asset).Identifier.Substring(4);
				if (pageCache.IsMapped(content.Guid))
				{
					content.FamilyClass = ExportCategory.Vegetation;
				}

				content.HeightInFeet = RpcHeightReader.GetHeightInFeet(asset);
				ComponentDefinition definition = new ComponentDefinition
				{
					Id = new ElementKey(Guid.NewGuid()),
					Content = content
				};
				ComponentInstance instance = new ComponentInstance
				{
					Definition = definition,
					Id = new ElementKey(Guid.NewGuid()),
					IsVisible = true,
					IsLayerVisible = true,
					Transformation = MatrixConverter.ToMat4(node.GetTransform())
				};
				builders.Peek().AddSubInstance(instance);
			}
			catch (Exception e)
			{
				ReportException(e);
				throw;
			}
		}

		public void OnLight(LightNode node)
		{
			try
			{
				LightContent light = lightConverter.ConvertLightNode(node);
				ExportBuilder builder = builders.Peek();
				// The key is the number of sub-instances the builder holds before this light is
				// added. For example, a builder with three sub-instances gives key 3 to the new
				// light.
				ElementKey key = new ElementKey(new Wrapper<int>(builder.CreateInstance().SubInstances.Length));
				var definition = new ComponentDefinition
				{
					Id = key,
					SubInstances = new ComponentInstance[0],
					Content = light
				};
				ComponentInstance instance = new ComponentInstance
				{
					Id = key,
					Definition = definition,
					Transformation = MatrixConverter.ToMat4(node.GetTransform()) * LightNodeConverter.AxisFlipMatrix,
					IsVisible = true,
					IsLayerVisible = true
				};
				builder.AddSubInstance(instance);
			}
			catch (Exception e)
			{
				ReportException(e);
				throw;
			}
		}

		public void OnDaylightPortal(DaylightPortalNode node)
		{
		}

		public void OnMaterial(MaterialNode node)
		{
			try
			{
				// Decals are rebuilt only for an overridden appearance. Otherwise they are
				// cleared, so later meshes do not inherit decals from an earlier material.
				if (node.HasOverriddenAppearance)
				{
					UpdateDecals(node);
				}
				else
				{
					currentDecals = null;
				}

				ElementId materialId = node.MaterialId;
				if (materialId == ElementId.InvalidElementId)
				{
					// An invalid material id leaves meshes keyed to ElementKey.Empty and converts
					// nothing.
					currentMaterial = ElementKey.Empty;
					return;
				}

				currentMaterial = CreateKey(materialId);
				// A material is converted at most once per key. Later nodes that use it only
				// update currentMaterial.
				if (scene.Materials.ContainsKey(currentMaterial))
				{
					return;
				}

				// When the id does not resolve to a Material, a warning is logged only the first
				// time this (link, material) pair is seen. The link variant also names the link
				// and the document title.
				if (currentDocument.GetElement(materialId) is Autodesk.Revit.DB.Material material)
				{
					var convertedMaterial = materialConverter.ConvertMaterial(material, materialSelection, node);
					scene.Materials[currentMaterial] = convertedMaterial;
				}
				else if (reportedMissingMaterials.Add(Tuple.Create(currentLink?.Id, materialId)))
				{
					if (currentLink != null)
					{
						LogWriter.LogWarning(logger,
							string.Format(EmbeddedStrings.GetString(13522), materialId, currentLink.Id, currentDocument.Title)
						);
					}
					else
					{
						LogWriter.LogWarning(logger,
							string.Format(EmbeddedStrings.GetString(13623), materialId)
						);
					}
				}
			}
			catch (Exception e)
			{
				ReportException(e);
				throw;
			}
		}

		private void UpdateDecals(MaterialNode node)
		{
			// Each texture slot of the override asset becomes one DecalInfo through CreateDecal,
			// which also records materials and decals in the scene.
			AppearanceAsset asset = materialFinder.FindOverrideAsset(node);

			MaterialAssignment[] assignments =
				materialConverter.ReadTextureSlots(asset, currentDocument);
			currentDecals = assignments
				.Select(CreateDecal)
				.ToArray();
		}

		public void OnPolymesh(PolymeshTopology node)
		{
			try
			{
				ExportFace face = MeshExporter2.ToMeshData(node);
				face.MaterialFront = currentMaterial;
				// A mesh outside any face, or on a two-sided face, uses the current material on
				// both sides. A one-sided face gets NoMaterial on its back.
				if (currentFace == null)
				{
					face.MaterialBack = currentMaterial;
				}
				else if (currentFace.IsTwoSided)
				{
					face.MaterialBack = currentMaterial;
				}
				else
				{
					face.MaterialBack = ElementKey.NoMaterial;
				}

				// The same decal array is shared by every mesh until the next OnMaterial replaces
				// or clears it.
				face.Decals = currentDecals;
				builders.Peek().AddFace(face);
			}
			catch (Exception e)
			{
				ReportException(e);
				throw;
			}
		}

		/// <summary>
		/// Qualifies ids by the current link so host and linked elements stay distinct. Id 42 in
		/// the host gives ElementKey(42); inside link instance 7 it gives
		/// ElementKey(LinkedElementKey(7, 42)).
		/// </summary>
		private ElementKey CreateKey(ElementId elementId)
		{
			if (currentLink == null)
			{
				return new ElementKey(elementId);
			}

			return new ElementKey(new LinkedElementKey(currentLink.Id, elementId));
		}

		private static bool IsCameraFamily(Element element)
		{
			if (element is FamilyInstance familyInstance)
			{
				// Instances of the camera family, compared by family name, are treated as cameras
				// and are never exported as geometry.
				if (familyInstance.Symbol.Family.Name == CameraFamilyManager.CameraFamilyName)
				{
					return true;
				}
			}

			return false;
		}

		private bool TryCreateFamilyProxy(Element element, out ComponentInstance instance)
		{
			if (element is FamilyInstance familyInstance)
			{
				// The symbol name must be in the loader's valid set, and the lookup must return
				// content. If either check fails, the element is exported as normal geometry.
				if (FamilyLoader.ValidFamilyNames.Contains(familyInstance.Symbol.Name))
				{
					FamilyProxyContent proxyContent =
						familyLookup.FindContent(currentDocument,
							element.ParametersMap);
					if (proxyContent != null)
					{
						// The key comes from the symbol rather than the instance, so every
						// placement of one proxy type shares the definition id.
						ElementKey key = CreateKey(familyInstance.Symbol.Id);
						ComponentDefinition definition = new ComponentDefinition
						{
							Id = key,
							SubInstances = new ComponentInstance[0],
							Content = proxyContent
						};
						instance = new ComponentInstance
						{
							Id = key,
							Definition = definition,
							IsLayerVisible = true,
							IsVisible = true,
							Transformation = MatrixConverter.ToMat4(familyInstance.GetTransform())
						};
						return true;
					}
				}
			}

			instance = null;
			return false;
		}

		private bool TryCreateAssetInstance(InstanceNode node, out ComponentInstance instance)
		{
			ElementId symbolId = node.GetSymbolId();
			if (currentDocument.GetElement(symbolId) is FamilySymbol symbol && assetPlacement.TryGetAssetGuid(symbol, out Guid guid))
			{
				mat4 matrix = MatrixConverter.ToMat4(node.GetTransform());
				// Mirroring is applied after the node transform. HandFlipped negates X and
				// FacingFlipped negates Y, so an instance flipped both ways has both axes negated.
				if (currentElement is FamilyInstance familyInstance)
				{
					if (familyInstance.HandFlipped)
					{
						matrix *= mat4.Scale(-1, 1, 1);
					}

					if (familyInstance.FacingFlipped)
					{
						matrix *= mat4.Scale(1, -1, 1);
					}
				}

				var definition = new ComponentDefinition
				{
					Id = new ElementKey(symbol.Id),
					Content = new SymbolContent(guid)
				};
				instance =
					new ComponentInstance
					{
						Id = new ElementKey(symbol.Id),
						Definition = definition,
						IsLayerVisible = true,
						IsVisible = true,
						Transformation = assetPlacement.GetPlacementTransform(matrix, symbol)
					};
				return true;
			}

			instance = null;
			return false;
		}

		private void ReportException(Exception exception)
		{
			InnerException = ExceptionDispatchInfo.Capture(exception);
			// Describes the failing element when one is current. Otherwise a generic description
			// is used, and the text is then wrapped in the error message.
			var description = currentElement != null
				? string.Format(EmbeddedStrings.GetString(13691), currentElement.Id, currentElement.Name, currentElement.Category?.Name)
				: EmbeddedStrings.GetString(13668);
			LogWriter.LogError(logger,
				string.Format(EmbeddedStrings.GetString(13756), description)
			);
		}

		/// <summary>
		/// Walks the whole definition tree and writes the same size onto every FamilyContent it
		/// reaches. Definitions with other content are passed through to their sub-instances.
		/// </summary>
		internal static void SetBoundingSize(ComponentDefinition definition, vec3 size)
		{
			if (definition.Content is FamilyContent content)
			{
				content.BbSize = size;
			}

			foreach (var subInstance in definition.SubInstances)
			{
				SetBoundingSize(subInstance.Definition, size);
			}
		}

		private DecalInfo CreateDecal(MaterialAssignment assignment)
		{
			// The decal material is keyed by the decal element's type. Every decal of one type
			// therefore shares a scene material, and each call overwrites that entry with the
			// assignment's material.
			ElementId typeId = currentDocument.GetElement(assignment.Id).GetTypeId();
			ElementKey materialKey = CreateKey(typeId);
			DecalInfo decal = new DecalInfo
			{
				Material = materialKey
			};
			decal.Position = assignment.Position;
			scene.Materials[materialKey] = assignment.Material;
			// Decal records are added to scene.Decals only for host elements. Decals inside links
			// still get their material and position.
			if (currentLink == null)
			{
				scene.Decals.Add(assignment.Id, typeId,
					currentElement.Id);
			}

			return decal;
		}
	}
}
