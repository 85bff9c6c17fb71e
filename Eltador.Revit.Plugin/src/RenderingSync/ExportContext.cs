/*
 * Turns a Revit custom-export traversal of a 3D view into exported model instances, materials and
 * decals stored in an ExportCache. Each element, instance and link callback pushes a
 * GeometryCollector onto _geometryStack. Meshes, lights, RPCs, sounds and assets go into the top
 * collector. The matching end callback pops that collector and builds a model instance, which is
 * nested into the parent collector or, at top level, stored in the cache. The callbacks share the
 * _current* fields, so each callback relies on Revit's nesting order of begin and end calls. Every
 * callback records a thrown exception in InnerException, logs it and rethrows.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.Assets;
using Eltador.Cad.ExportedWorld;
using Eltador.Revit.Plugin.Assets;
using Eltador.Revit.Plugin.Materials;
using Eltador.Revit.Plugin.Materials.Textures;
using Eltador.Revit.Plugin.RenderingSync.Geometry;
using Eltador.Revit.Plugin.RenderingSync.Lights;
using Eltador.Revit.Plugin.Sounds;
using Eltador.Revit.Plugin.Views;
using GlmSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using IExportContext = Autodesk.Revit.DB.IExportContext;

namespace Eltador.Revit.Plugin.RenderingSync
{
	public class ExportContext : IExportContext
	{
		/// <summary>
		/// Overwritten by CaptureException with the latest exception thrown by a callback, so it
		/// can be rethrown later with its original stack trace through ExceptionDispatchInfo.Throw.
		/// </summary>
		public ExceptionDispatchInfo InnerException { get; private set; }

		/// <summary>
		/// Mirror across the local X axis, right-multiplied in ComposeAssetTransformation when the
		/// instance is hand-flipped.
		/// </summary>
		private static readonly dmat4 HandFlipTransform = dmat4.Scale(-1, 1, 1);
		/// <summary>
		/// Mirror across the local Y axis, right-multiplied when the instance is facing-flipped.
		/// </summary>
		private static readonly dmat4 FacingFlipTransform = dmat4.Scale(1, -1, 1);

		/// <summary>
		/// Joins the link type's UniqueId and the linked element's UniqueId into one persistent id,
		/// e.g. "A" and "B" give "A_B".
		/// </summary>
		private const string LinkedInstanceIdSeparator = "_";

		private readonly ExportCache _cache;
		private readonly CancellationToken _cancellationToken;
		private readonly ILogger _logger;
		private readonly RevitLiveCamera _revitLiveCamera;
		private readonly IMaterialSourceSelector _materialSourceSelector;

		private readonly Document _document;
		private readonly MaterialParser _materialParser;
		private readonly LightParser _lightParser;
		private readonly SoundParser _soundParser;
		private readonly EltadorAssetManager _assetManager;
		private readonly InstanceDefinitionCache _instanceDefinitionCache;
		private readonly ProgressCalculator _progress;
		/// <summary>
		/// One collector for each open element, instance or link; whatever is exported next goes
		/// into the top entry.
		/// </summary>
		private readonly Stack<GeometryCollector> _geometryStack = new Stack<GeometryCollector>();
		/// <summary>
		/// Pushed and popped in step with the instance collectors; a null entry marks an asset
		/// instance whose definition is not filled here.
		/// </summary>
		private readonly Stack<ExportedModelDefinition> _instanceDefinitionStack = new Stack<ExportedModelDefinition>();
		/// <summary>
		/// Holds (link id or null, material id) pairs already warned about, so each missing
		/// material is logged once per host or link.
		/// </summary>
		private readonly HashSet<Tuple<ElementId, ElementId>> _missingMaterialIds = new HashSet<Tuple<ElementId, ElementId>>();

		/// <summary>
		/// Switches to the linked document between OnLinkBegin and OnLinkEnd, and is the host
		/// document otherwise; element and material lookups go through it.
		/// </summary>
		private Document _currentDocument;
		private Autodesk.Revit.DB.Element _currentElement;
		private Face _currentFace;
		/// <summary>
		/// Non-null only inside a link; while it is set, CreateId produces link-scoped ids.
		/// </summary>
		private RevitLinkInstance _currentLink;
		/// <summary>
		/// Set by OnMaterial and read by every following OnPolymesh; ExportId.Empty means no usable
		/// material.
		/// </summary>
		private ExportId _currentMaterialId;
		private ExportedDecal[] _currentDecals;

		public ExportContext(View3D view, ExportCache cache, MaterialParser materialParser, LightParser lightParser,
			SoundParser soundParser, EltadorAssetManager assetManager, CancellationToken cancellationToken,
			DocumentElementCounter documentElementCounter, RevitLiveCamera revitLiveCamera,
			IMaterialSourceSelector materialSourceSelector, ILogger logger)
		{
			_cache = cache;
			_materialParser = materialParser;
			_lightParser = lightParser;
			_soundParser = soundParser;
			_assetManager = assetManager;
			_cancellationToken = cancellationToken;
			_logger = logger;
			_revitLiveCamera = revitLiveCamera;
			_materialSourceSelector = materialSourceSelector;

			// The view's document is kept as the host document, which OnViewBegin and OnLinkEnd
			// restore as the current document.
			_document = view.Document;
			_instanceDefinitionCache = new InstanceDefinitionCache(view, logger);
			_progress = new ProgressCalculator(view, documentElementCounter);
		}

		/// <summary>
		/// Forwards subscriptions straight to the ProgressCalculator, which raises the progress
		/// events.
		/// </summary>
		public event EventHandler<ProgressCalculator.ProgressEventArgs> ProgressChanged
		{
			add => _progress.ProgressChanged += value;
			remove => _progress.ProgressChanged -= value;
		}

		public bool Start() => true;

		public void Finish() {}

		/// <summary>
		/// Returns the token's state on each poll, so cancelling the token stops the traversal.
		/// </summary>
		public bool IsCanceled() => _cancellationToken.IsCancellationRequested;

		public RenderNodeAction OnViewBegin(ViewNode node)
		{
			_currentDocument = _document;

			return RenderNodeAction.Proceed;
		}

		public void OnViewEnd(ElementId elementId) {}

		/// <summary>
		/// The collector is pushed before any early return, so every path leaves exactly one entry
		/// for the matching OnElementEnd to pop.
		/// </summary>
		public RenderNodeAction OnElementBegin(ElementId elementId)
		{
			try
			{
				_geometryStack.Push(new GeometryCollector());
				var id = CreateId(elementId);
				// An element that is already in the cache under the same link-aware id is not
				// exported again; _currentElement keeps its previous value in that case.
				if (_cache.Elements.ContainsKey(id))
					return RenderNodeAction.Skip;

				_currentElement = _currentDocument.GetElement(elementId);

				if (IsIgnored(_currentElement))
					return RenderNodeAction.Skip;
				if (IsLiveCamera(_currentElement))
					return RenderNodeAction.Skip;

				// A sound source becomes a single instance in this element's own collector, so
				// OnElementEnd still wraps it as the element's model instance.
				if (TryParseSoundSource(_currentElement, out var soundInstance))
				{
					_geometryStack.Peek().Add(soundInstance);

					return RenderNodeAction.Skip;
				}

				return RenderNodeAction.Proceed;
			} catch(Exception e)
			{
				CaptureException(e);
				throw;
			}
		}

		/// <summary>
		/// Skips annotation-category elements and any element that carries the clash-guid parameter
		/// named below.
		/// </summary>
		private bool IsIgnored(Autodesk.Revit.DB.Element element)
		{
			if (element.Category?.CategoryType == CategoryType.Annotation)
				return true;

			if (element.ParametersMap?.Contains("BIM Track Clash Guid") == true)
				return true;

			return false;
		}

		/// <summary>
		/// Pops this element's collector and, if it gathered anything, wraps it as an instance with
		/// identity transform. Inside a link, the link's collector is still on the stack, so linked
		/// elements are nested into it instead of being stored in the cache. Progress advances
		/// whether or not geometry was produced.
		/// </summary>
		public void OnElementEnd(ElementId elementId)
		{
			try
			{
				var collector = _geometryStack.Pop();
				if (collector.HasGeometry)
				{
					var md = collector.ToModelDefinition() with { Id = CreateId(elementId) };
					// The persistent id is stored, so make sure it's the same as in flattened mode
					var persistentId = md.Id.Id is ElementIdInLinkedProject ?
						_document.GetElement(_currentLink.GetTypeId()).UniqueId + LinkedInstanceIdSeparator +
						_currentElement.UniqueId :

						_currentElement.UniqueId;
					// Treats the element as an RPC when it is a FamilyInstance whose
					// REMOTE_FAMILY_TYPE_NAME parameter exists, whatever its value.
					if (IsSingleRpcInstance(_currentElement, out var rpcInstance))
					{
						SetRpcBoundingBox(rpcInstance, md);
					}
					var mi = new ExportedModelInstance
					{
						Id = md.Id,
						PersistentId = new[] { persistentId },
						Definition = md,
						IsLayerVisible = true,
						IsVisible = true,
						Transformation = dmat4.Identity,
						FamilyClass = FamilyClassMapping.GetFromCategory(_currentElement.Category)
					};
					if (_geometryStack.Count == 0)
						_cache.Elements[mi.Id] = mi;
					else _geometryStack.Peek().Add(mi);
				}

				_progress.OnElementEnd(elementId);
			} catch(Exception e)
			{
				CaptureException(e);
				throw;
			}
		}

		private bool IsSingleRpcInstance(Autodesk.Revit.DB.Element element, out FamilyInstance rpcInstance)
		{
			if (element is FamilyInstance fi &&
				element.get_Parameter(BuiltInParameter.REMOTE_FAMILY_TYPE_NAME) is not null)
			{
				rpcInstance = fi;
				return true;
			}
			rpcInstance = null;
			return false;
		}

		/// <summary>
		/// Gives the element's definition an RPC size when its content is itself an ExportedRpc.
		/// Otherwise every RPC nested anywhere below it gets IgnoreFitAabb set.
		/// </summary>
		private void SetRpcBoundingBox(FamilyInstance rpcInstance, ExportedModelDefinition modelDefinition)
		{
			// for a RPC, it makes no sens to respect got "IgnoreFitAabb flag (used for meshes inside RPCs and reuniting models), because this
			// will have the RPC behave like a mesh inside a RPC
			static void SetSizeToAabbFalse(ExportedModelDefinition def)
			{
				// Walks the definition tree recursively and sets IgnoreFitAabb to true on each
				// ExportedRpc content it finds.
				if (def.Content is ExportedRpc rpc)
				{
					rpc.IgnoreFitAabb = true;
				}
				foreach (var sub in def.SubInstances)
				{
					SetSizeToAabbFalse(sub.Definition);
				}
			}

			if (modelDefinition.Content is ExportedRpc exportedRpc)
			{
				// for single RPC instances even though the instances world transformation is not defined by revit,
				// we can calculate the object model dimension based on the boundingbox of the RCP instance
				var options = new Options();
				// Applying the inverse placement transform brings the geometry back into the
				// family's local frame, so rotation or translation of the placement does not
				// enlarge the box.
				var transform = rpcInstance.get_Geometry(options)
					.GetTransformed(rpcInstance.GetTransform().Inverse);
				var bounds = transform.GetBoundingBox();
				// The size is Max minus Min in Revit internal units, e.g. Min (0,0,0) and Max
				// (2,1,6) give (2,1,6), narrowed to float.
				var size = (bounds.Max.ToGlm() - bounds.Min.ToGlm());
				exportedRpc.BbSize = (vec3)size;
			}
			else
			{
				// if the RPC is made out of multiple nested instances, we can't know the overall extent without going through all sub-instances
				// and calculating their boundingbox. A the moment, we are not supporting this, thus we fall back to ignores the aabb size calculation on the client side
				// as a result, the current value is ignored
				SetSizeToAabbFalse( modelDefinition);
			}
		}


		/// <summary>
		/// Asset symbols are exported as one asset instance and their content is not traversed.
		/// Other instances first get a shared definition from the cache. When isNew is reported, an
		/// instance referencing that definition is added and the node is skipped. Otherwise
		/// traversal proceeds so that OnInstanceEnd can fill the definition.
		/// </summary>
		public RenderNodeAction OnInstanceBegin(InstanceNode node)
		{
			try
			{
				if (TryParseAsset(node, out var assetInstance))
				{
					_geometryStack.Peek().Add(assetInstance);

					// Add a collector and a corresponding 'null' item on the instance definition stack to indicate that we don't want
					// to fill in the data for this instance manually.
					_geometryStack.Push(new GeometryCollector());
					// The empty collector and null definition make the matching OnInstanceEnd pop
					// a balanced pair and return early.
					_instanceDefinitionStack.Push(null);

					return RenderNodeAction.Skip;
				}

				var instanceId = RevitMultiVersion.GetSymbolGeometryIdentifier(node);
				var md = _instanceDefinitionCache.GetInstanceDefinition(_currentElement, instanceId,out bool isNew);
				// If the transform cannot be converted, no instance is added here, but both stacks
				// are still pushed so that the end call stays balanced.
				if (isNew && TryConvertToMat4(node.GetTransform(), out var transformation))
				{
					var mi = new ExportedModelInstance
					{
						Id = new ExportId(Guid.NewGuid()),
						Definition = md,
						IsLayerVisible = true,
						IsVisible = true,
						Transformation = transformation
					};
					_geometryStack.Peek().Add(mi);
				}

				_geometryStack.Push(new GeometryCollector());
				_instanceDefinitionStack.Push(md);

				return isNew ? RenderNodeAction.Skip : RenderNodeAction.Proceed;
			} catch(Exception e)
			{
				CaptureException(e);
				throw;
			}
		}

		/// <summary>
		/// Pops the collector and definition pushed by OnInstanceBegin. An empty collector ends
		/// here, which covers assets and skipped definitions. Otherwise it fills the definition
		/// from the collected geometry and stores it back in the cache. It then adds a transformed
		/// instance of that definition to the parent collector.
		/// </summary>
		public void OnInstanceEnd(InstanceNode node)
		{
			try
			{
				var collector = _geometryStack.Pop();
				var instanceDefinition = _instanceDefinitionStack.Pop();
				if (!collector.HasGeometry)
					return;

				var instanceId = RevitMultiVersion.GetSymbolGeometryIdentifier(node);
				var symbol = _currentDocument.GetElement(instanceId.SymbolId);
				// A missing symbol is only logged; the instance is still exported with
				// FamilyClass.UNDEFINED.
				if (symbol is null)
				{
					_logger.LogWarning($"symbol is null for instance of element with id {_currentElement.Id}");
				}

				// Identity matrices can occur on family instances outside of families.
				// Since the instance will contain the transformation itself, this is usually a mistake on Revit's side.
				// In this case, we assume the instance definition should be used directly as it is the surrounding instance that isn't relevant.
				if (!TryConvertToMat4(node.GetTransform(), out var transformation))
					return;

				instanceDefinition = collector.FillModelDefinition(instanceDefinition);
				_instanceDefinitionCache.UpdateInstanceDefinition(_currentElement, instanceId, instanceDefinition);

				var mi = new ExportedModelInstance
				{
					Id = new ExportId(Guid.NewGuid()),
					Definition = instanceDefinition,
					IsLayerVisible = true,
					IsVisible = true,
					Transformation = transformation,
					FamilyClass = symbol is not null ? FamilyClassMapping.GetFromCategory(symbol.Category) : FamilyClass.UNDEFINED,
				};
				_geometryStack.Peek().Add(mi);
			} catch(Exception e)
			{
				CaptureException(e);
				throw;
			}
		}

		/// <summary>
		/// The link instance is the element whose OnElementBegin came just before. If it is not a
		/// RevitLinkInstance, the cast gives null. The link gets its own collector, so the geometry
		/// of all linked elements gathers under it.
		/// </summary>
		public RenderNodeAction OnLinkBegin(LinkNode node)
		{
			try
			{
				_currentDocument = node.GetDocument();
				_currentLink = _currentElement as RevitLinkInstance;

				_geometryStack.Push(new GeometryCollector());
				_instanceDefinitionCache.OnLinkBegin(_currentLink);
				_progress.OnLinkBegin(_currentLink);

				return RenderNodeAction.Proceed;
			} catch(Exception e)
			{
				CaptureException(e);
				throw;
			}
		}

		/// <summary>
		/// Builds one read-only instance for the whole link and stores it in the cache under the
		/// link instance's id. This happens before the state reset, because CreateId still needs
		/// _currentLink here. Afterwards _currentElement goes back to the link instance for the
		/// link element's own OnElementEnd.
		/// </summary>
		public void OnLinkEnd(LinkNode node)
		{
			try
			{
				var collector = _geometryStack.Pop();
				if (collector.HasGeometry)
				{ 
					var md = collector.ToModelDefinition() with { Id = CreateId(ElementId.InvalidElementId) };
					if (TryConvertToMat4(node.GetTransform(), out var transformation))
					{
					 var mi = new ExportedModelInstance
					 {
						Definition = md,
						Id = new ExportId(_currentLink.Id),
						PersistentId = new[] {_currentLink.UniqueId},
						IsLayerVisible = true,
						IsVisible = true,
						Transformation = transformation,
						IsReadonly = true
					};
					_cache.Elements[mi.Id] = mi;
					}		
				}

				_currentDocument = _document;
				_currentElement = _currentLink;
				_currentLink = null;
				_instanceDefinitionCache.OnLinkEnd();
				_progress.OnLinkEnd();
			} catch(Exception e)
			{
				CaptureException(e);
				throw;
			}
		}

		/// <summary>
		/// The face is stored so that OnPolymesh can decide whether the back side gets the
		/// material.
		/// </summary>
		public RenderNodeAction OnFaceBegin(FaceNode node)
		{
			try
			{
				var face = node.GetFace();

				_currentFace = face;

				return RenderNodeAction.Proceed;
			} catch(Exception e)
			{
				CaptureException(e);
				throw;
			}
		}

		public void OnFaceEnd(FaceNode node)
		{
			// Cleared so that polymeshes arriving outside a face see null and keep the material on
			// both sides.
			_currentFace = null;
		}

		/// <summary>
		/// Each RPC node becomes its own definition and instance with fresh GUIDs. The GUID is
		/// taken from the asset name after its first four characters; a shorter name makes
		/// Substring throw, which is captured and rethrown like any other failure.
		/// </summary>
		public void OnRPC(RPCNode node)
		{
			try
			{
				if (!TryConvertToMat4(node.GetTransform(), out var transformation))
					return;

				var asset = node.GetAsset();

				var instance = new ExportedRpc
				{
					Guid = asset.Name.Substring(4), //cut out the "RPC_" prefix to only get the uuid
					HeightInFeet = (float)asset.GetHeightInFeet(_logger)
				};

				var modelDefinition = new ExportedModelDefinition
				{
					Id = new ExportId(Guid.NewGuid()),
					Content = instance
				};

				var modelInstance = new ExportedModelInstance
				{
					Definition = modelDefinition,
					Id = new ExportId(Guid.NewGuid()),
					IsVisible = true,
					IsLayerVisible = true,
					Transformation = transformation
				};

				_geometryStack.Peek().Add(modelInstance);
			} catch(Exception e)
			{
				CaptureException(e);
				throw;
			}
		}

		/// <summary>
		/// The light is parsed before the transform is checked, so a light whose transform cannot
		/// be converted is parsed and then dropped.
		/// </summary>
		public void OnLight(LightNode node)
		{
			try
			{
				var light = _lightParser.ParseLight(node);

				var geometryCollector = _geometryStack.Peek();
				// The id is based on how many sub-instances the collector holds at this moment,
				// e.g. two existing entries give LightIndex 2.
				var lightId = new ExportId(new { LightIndex = geometryCollector.ToModelDefinition().SubInstances.Length });

				// Identity matrices can occur on family instances outside of families.
				// Since the instance will contain the transformation itself, this is a mistake on Revit's side.
				// In this case, we assume the instance definition should be used directly as it is the surrounding instance that isn't relevant.
				if (!TryConvertToMat4(node.GetTransform(), out var transformation))
					return;

				var lightDefinition = new ExportedModelDefinition
				{
					Id = lightId,
					SubInstances = new ExportedModelInstance[] { },
					Content = light
				};

				var lightInstance = new ExportedModelInstance
				{
					Id = lightId,
					Definition = lightDefinition,
					Transformation = transformation * LightParser.TransformationToCommonCoordinateSystem,
					IsVisible = true,
					IsLayerVisible = true
				};

				geometryCollector.Add(lightInstance);
			} catch(Exception e)
			{
				CaptureException(e);
				throw;
			}
		}

		// ReSharper disable once InconsistentNaming
		public void OnMaterial(MaterialNode node)
		{
			try
			{
				if (node.HasOverriddenAppearance)
				{
					OnDecals(node);
				} else
				{
					_currentDecals = [];
				}

				var materialId = node.MaterialId;
				if (materialId == ElementId.InvalidElementId)
				{
					_currentMaterialId = ExportId.Empty;
					return;
				}

				_currentMaterialId = CreateId(materialId);

				if (_cache.Materials.ContainsKey(_currentMaterialId))
					return;

				if (_currentDocument.GetElement(materialId) is Material element)
				{
					_cache.Materials[_currentMaterialId] = _materialSourceSelector.GetMaterialForWorld(element, node);
				} else
				{
					_currentMaterialId = ExportId.Empty;

					// HashSet.Add returns false for a pair already seen, which stops the warning
					// from repeating.
					if (_missingMaterialIds.Add(Tuple.Create(_currentLink?.Id, materialId)))
					{
						if (_currentLink is not null)
							_logger.LogWarning($"Material {materialId} not found in linked project {_currentLink.Id} ({_currentDocument.Title})");
						else
							_logger.LogWarning($"Material {materialId} not found");
					}
				}
			} catch(Exception e)
			{
				CaptureException(e);
				throw;
			}
		}

		private void OnDecals(MaterialNode node)
		{
			var appearanceOverride = node.GetAppearanceOverride();
			var decals = _materialParser.ParseDecals(appearanceOverride, _currentDocument);
			_currentDecals = decals.Select(ExportDecal).ToArray();
		}

		/// <summary>
		/// Each decal's material is keyed by its element's type id and overwritten on every call.
		/// Decals are recorded in the cache's decal registry only for the host document.
		/// </summary>
		private ExportedDecal ExportDecal(ParsedDecal decal)
		{
			var decalTypeId = _currentDocument.GetElement(decal.Id).GetTypeId();
			var decalMaterialId = CreateId(decalTypeId);
			var exportedDecal = new ExportedDecal
			{
				Material = decalMaterialId,
				Position = decal.Position
			};
			_cache.Materials[decalMaterialId] = new WorldGraphMaterial { MainMaterial = decal.Material };
			if (_currentLink is null)
			{
				_cache.Decals.Add(decal.Id, decalTypeId, _currentElement.Id);
			}

			return exportedDecal;
		}

		/// <summary>
		/// The mesh takes the material and decals set by the latest OnMaterial call. The back side
		/// gets the same material when there is no face or the face is two-sided; otherwise it gets
		/// ExportId.NoMaterial.
		/// </summary>
		public void OnPolymesh(PolymeshTopology node)
		{
			try
			{
				var face = _currentFace;
				var materialBack = face is null || face.IsTwoSided ? _currentMaterialId : ExportId.NoMaterial;

				// The face might be null if the polymesh doesn't belong to an element geometry, e.g. view text.
				// We still want to set materials for them, but we don't want to generate any global materials.
				var meshGeometry = RevitGeometryParser.ParsePolymesh(node) with
				{
					MaterialFront = _currentMaterialId,
					MaterialBack = materialBack,
					Decals = _currentDecals
				};

				_geometryStack.Peek().Add(meshGeometry);
			} catch(Exception e)
			{
				CaptureException(e);
				throw;
			}
		}

		/// <summary>
		/// Inside a link, the link instance id is paired with the element id, so equal element ids
		/// in different links or in the host give distinct keys.
		/// </summary>
		private ExportId CreateId(ElementId id) =>
			_currentLink is null ? new ExportId(id) : new ExportId(new ElementIdInLinkedProject(_currentLink.Id, id));

		/// <summary>
		/// True only for family instances whose family the live camera recognises as its camera.
		/// </summary>
		private bool IsLiveCamera(Autodesk.Revit.DB.Element element)
		{
			if (element is FamilyInstance familyInstance)
			{
				if (_revitLiveCamera.IsCameraElement(familyInstance.Symbol.Family))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Matches family instances whose symbol name is exactly "EltadorSoundsource". The
		/// definition id comes from the symbol, and the instance reuses the same id. When parsing
		/// yields null or the transform fails, the method returns false and the element is
		/// traversed normally.
		/// </summary>
		private bool TryParseSoundSource(Autodesk.Revit.DB.Element element, out ExportedModelInstance soundInstance)
		{
			soundInstance = null;

			if (element is FamilyInstance fi && fi.Symbol.Name == "EltadorSoundsource")
			{
				var exportedSound = _soundParser.ParseSound(_currentDocument, element.ParametersMap);
				if (exportedSound is not null)
				{
					if (!TryConvertToMat4(fi.GetTransform(), out var transformation))
						return false;

					var modelDefinitionId = CreateId(fi.Symbol.Id);
					var definition = new ExportedModelDefinition
					{
						Id = modelDefinitionId,
						SubInstances = new ExportedModelInstance[] { },
						Content = exportedSound
					};

					soundInstance = new ExportedModelInstance
					{
						Id = modelDefinitionId,
						Definition = definition,
						IsLayerVisible = true,
						IsVisible = true,
						Transformation = transformation
					};

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Handles symbols that the asset manager knows as assets. When the transform fails, it
		/// returns false, and OnInstanceBegin then treats the node as a normal instance.
		/// </summary>
		private bool TryParseAsset(InstanceNode node, out ExportedModelInstance assetInstance)
		{
			assetInstance = null;

			var instanceId = RevitMultiVersion.GetSymbolGeometryIdentifier(node);

			var symbol = _currentDocument.GetElement(instanceId.SymbolId) as FamilySymbol;
			if (symbol is not null && _assetManager.TryGetAssetData(symbol, out var assetData))
			{
				if (!TryConvertToMat4(node.GetTransform(), out var transformation))
					return false;

				bool isHandFlipped;
				bool isFacingFlipped;
				bool isFlippingDefined;
				if (_currentElement is FamilyInstance instance)
				{
					isHandFlipped = instance.HandFlipped;
					isFacingFlipped = instance.FacingFlipped;
					isFlippingDefined = true;
				}
				else
				{
					isHandFlipped = false;
					isFacingFlipped = false;
					isFlippingDefined = false;
				}

				var parametricOptions = _assetManager.ReadParametricOptions(_currentElement);

				var instantiationScale = _assetManager.ExtractScale(symbol, _currentElement);

				transformation = ComposeAssetTransformation(transformation, isHandFlipped, isFacingFlipped,
					instantiationScale);

				// A FamilyInstance gets Guid.Empty, so its asset id stays the same on every
				// export. Other elements get a fresh Guid each time.
				var instanceGuid = isFlippingDefined ? Guid.Empty : Guid.NewGuid();
				var id = new ExportId(new AssetId(CreateId(_currentElement.Id), instanceGuid));

				var definition = new ExportedModelDefinition
				{
					Id = id,
					Content = new ExportedAsset
					{
						Id = assetData.AssetId,
						Source = assetData.AssetSource
					}
				};

				assetInstance = new ExportedModelInstance
				{
					Id = id,
					Definition = definition,
					IsLayerVisible = true,
					IsReadonly = _assetManager.IsLinkedAsset(symbol),
					IsVisible = true,
					Transformation = transformation,
					AssetParametricOptionsData = parametricOptions
				};

				return true;
			}

			return false;
		}

		/// <summary>
		/// Flips are right-multiplied, so they act in the asset's local frame before the node
		/// transform. For example, both flips give node × Scale(-1,-1,1). The scale is applied
		/// last, through EltadorAssetManager.GetTransformation.
		/// </summary>
		internal static dmat4 ComposeAssetTransformation(dmat4 nodeTransformation, bool isHandFlipped, bool isFacingFlipped, double scale)
		{
			var finalTransformation = nodeTransformation;
			if (isHandFlipped)
			{
				finalTransformation *= HandFlipTransform;
			}
			if (isFacingFlipped)
			{
				finalTransformation *= FacingFlipTransform;
			}
			// the scaling of the instance, must be apllied after(!) any hand flip and mirroring transformation
			finalTransformation = EltadorAssetManager.GetTransformation(finalTransformation, scale);
			return finalTransformation;
		}

		/// <summary>
		/// A conversion failure is logged as a warning with the current element's details and
		/// returns false with a default matrix. Every caller then drops the item it was building.
		/// </summary>
		private bool TryConvertToMat4(Transform transform, out dmat4 transformation)
		{
			transformation = default;
			try
			{
				transformation = transform.ToGlm();
				return true;
			} catch(Exception e)
			{
				_logger.LogException(e, "Captured exception for element " + GetCurrentElementInfo(), LogLevel.Warning);
			}

			return false;
		}

		private void CaptureException(Exception e)
		{
			// Only the latest exception is kept; an earlier captured one is replaced.
			InnerException = ExceptionDispatchInfo.Capture(e);
			_logger.LogError($"Captured exception for element {GetCurrentElementInfo()}");
		}

		private string GetCurrentElementInfo()
		{
			if (_currentElement is null)
				return "id: <no id>";

			// A null category leaves the category part of the message empty.
			return $"id:{_currentElement.Id}, name: {_currentElement.Name}, category: {_currentElement.Category?.Name}";
		}
	}
}
