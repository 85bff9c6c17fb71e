/*
 * Turns Revit's render traversal of a 3D view into exported model definitions and instances, which
 * it stores in an ExportCache. Revit calls OnViewBegin, then OnElementBegin/End for each element,
 * with OnInstanceBegin/End and OnLinkBegin/End nested inside. OnMaterial sets the current material
 * and decals, and the OnPolymesh calls that follow stamp them onto mesh faces. A stack of
 * GeometryCollector objects mirrors that nesting: each begin pushes a collector, and each end pops
 * it and adds the result either to the parent collector or, for top-level elements and whole
 * links, to the cache. Fields for the current document, element, link, face and material carry
 * context from one callback to the next, so the callback order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Autodesk.Revit.DB;
using Eltador.Cad.Assets;
using Eltador.Cad.ExportedWorld;
using Eltador.Revit.Plugin.EltadorAssets;
using Autodesk.Revit.Utility;
using Eltador.Revit.Plugin.ExtensionMethods;
using Eltador.Revit.Plugin.Revit;
using Eltador.Revit.Plugin.UpdateLogic;
using GlmSharp;
using ViewProjection;

namespace Eltador.Revit.Plugin.Export
{
  public class ExportContext : IExportContext
  {
    /// <summary>
    /// Set by CaptureException to the latest exception from any callback, keeping its stack trace
    /// so a caller can rethrow it after the export returns.
    /// </summary>
    public ExceptionDispatchInfo InnerException { get; private set; }

    /// <summary>
    /// Holds one collector per open element, instance or link. The top collector receives meshes,
    /// lights, RPCs and child instances.
    /// </summary>
    private readonly Stack<GeometryCollector> _geometryStack = new Stack<GeometryCollector>();
    /// <summary>
    /// Runs in step with the geometry stack for instances only. OnInstanceBegin pushes a
    /// definition, or null for assets, and OnInstanceEnd pops it together with the matching
    /// collector.
    /// </summary>
    private readonly Stack<ExportedModelDefinition> _instanceDefinitionStack = new Stack<ExportedModelDefinition>();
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
    /// Stores pairs of link instance id (null in the host document) and material id that have
    /// already been warned about, so each missing material is logged only once per link.
    /// </summary>
    private readonly HashSet<Tuple<ElementId, ElementId>> _missingMaterialIds = new HashSet<Tuple<ElementId, ElementId>>();
    /// <summary>
    /// The document whose ids the incoming nodes refer to. It is the host document at view start
    /// and is switched to the linked document between OnLinkBegin and OnLinkEnd.
    /// </summary>
    private Document _currentDocument;
    private Element _currentElement;
    private Face _currentFace;
    private RevitLinkInstance _currentLink;
    /// <summary>
    /// Material applied to later polymeshes. It is ExportId.Empty when the node's material id is
    /// invalid or the material element cannot be found.
    /// </summary>
    private ExportId _currentMaterialId;
    /// <summary>
    /// Decals from an overridden appearance, or null when there is none. Every polymesh takes them
    /// until the next OnMaterial call.
    /// </summary>
    private ExportedDecal[] _currentDecals;

    public ExportContext(
      View3D view,
      ExportCache cache,
      MaterialParser materialParser,
      LightParser lightParser,
      SoundParser soundParser,
      EltadorAssetManager assetManager,
      CancellationToken cancellationToken,
      DocumentElementCounter documentElementCounter,
      RevitLiveCamera revitLiveCamera,
      IMaterialSourceSelector materialSourceSelector,
      ILogger logger)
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
      // Keeps the host document so it can be restored after each link.
      _document = view.Document;
      _instanceDefinitionCache = new InstanceDefinitionCache(view, logger);
      _progress = new ProgressCalculator(view, documentElementCounter);
    }

    /// <summary>
    /// Forwards subscriptions directly to the progress calculator, so handlers are held there and
    /// not here.
    /// </summary>
    public event EventHandler<ProgressCalculator.ProgressEventArgs> ProgressChanged
    {
      add { _progress.ProgressChanged += value; }
      remove { _progress.ProgressChanged -= value; }
    }

    public bool Start() => true;

    public void Finish() { }

    /// <summary>
    /// Revit polls this during the traversal; once the token is cancelled it returns true and the
    /// export stops.
    /// </summary>
    public bool IsCanceled() => _cancellationToken.IsCancellationRequested;

    public RenderNodeAction OnViewBegin(ViewNode node)
    {
      _currentDocument = _document;
      return RenderNodeAction.Proceed;
    }

    public void OnViewEnd(ElementId elementId) { }

    public RenderNodeAction OnElementBegin(ElementId elementId)
    {
      try
      {
        // The collector is pushed before any early return, so the unconditional pop in
        // OnElementEnd finds a collector whichever branch returned.
        _geometryStack.Push(new GeometryCollector());
        // The id is qualified by the current link, so the same element id inside a different link
        // does not count as already cached.
        var currentId = CreateId(elementId);
        if (_cache.Elements.ContainsKey(currentId))
          return RenderNodeAction.Skip;
        _currentElement = _currentDocument.GetElement(elementId);
        if (IsIgnored(_currentElement))
          return RenderNodeAction.Skip;
        if (IsLiveCamera(_currentElement))
          return RenderNodeAction.Skip;
          // A sound source goes into the collector just pushed for this element, so OnElementEnd
          // wraps it like the element's other content, and Revit skips the element's own geometry.
          if (TryParseSoundSource(_currentElement, out ExportedModelInstance soundInstance))
          {
            _geometryStack.Peek().Add(soundInstance);
            return RenderNodeAction.Skip;
          }

        return RenderNodeAction.Proceed;
      }
      catch (Exception e)
      {
        CaptureException(e);
        throw;
      }
    }

    /// <summary>
    /// Drops annotation-category elements and elements that carry the clash-guid parameter. An
    /// element with no category does not count as annotation.
    /// </summary>
    private bool IsIgnored(Element element)
    {
      if (element.Category?.CategoryType == CategoryType.Annotation)
        return true;
      if (element.ParametersMap != null && element.ParametersMap.Contains("BIM Track Clash Guid"))
        return true;
      return false;
    }

    public void OnElementEnd(ElementId elementId)
    {
      try
      {
        // Pops the collector that OnElementBegin pushed for this element. Progress is reported
        // even when the collector is empty.
        GeometryCollector collector = _geometryStack.Pop();
        if (collector.HasGeometry)
        {
          // Record copy with only the Id replaced, using the element's link-qualified id.
          ExportedModelDefinition modelDefinition = collector.ToModelDefinition() with {Id = CreateId(elementId)};

          if(IsSingleRpcInstance(_currentElement, out FamilyInstance rpc))
          {
            SetRpcBoundingBox(rpc, modelDefinition);
          }

          ExportedModelInstance newElement = new ExportedModelInstance
          {
            Id = modelDefinition.Id, Definition = modelDefinition, IsLayerVisible = true, IsVisible = true, Transformation = dmat4.Identity,
            FamilyClass = FamilyClassMapping.GetFromCategory(_currentElement.Category)
          };
          // An empty stack means the element is top-level and goes straight into the cache.
          // Elements inside a link find the link's collector still on the stack, so they are
          // gathered into the link instead.
          if (_geometryStack.Count == 0)
          {
            _cache.Elements[newElement.Id] = newElement;
          }
          else
          {
            _geometryStack.Peek().Add(newElement);
          }
        }
        _progress.OnElementEnd(elementId);
      }
      catch (Exception e)
      {
        CaptureException(e);
        throw;
      }
    }

    /// <summary>
    /// A family instance counts as RPC when it has the RPC bounding-box height parameter.
    /// </summary>
    private bool IsSingleRpcInstance(Element element, out FamilyInstance rpcInstance)
    {
      if (element is FamilyInstance instance && element.get_Parameter(BuiltInParameter.RPC_BB_HE) != null)
      {
        rpcInstance = instance;
        return true;
      }

      rpcInstance = null;
      return false;
    }

    /// <summary>
    /// When the definition's own content is an RPC, its size comes from the instance geometry's
    /// bounding box. That box is taken in the instance's local frame because the inverse transform
    /// is applied first, so rotation cannot enlarge it; for example, min (0,0,0) and max (2,1,6)
    /// give BbSize (2,1,6). Otherwise, every RPC nested anywhere in the definition tree is marked
    /// to ignore AABB fitting.
    /// </summary>
    private void SetRpcBoundingBox(FamilyInstance rpcInstance, ExportedModelDefinition modelDefinition)
    {
      if (modelDefinition.Content is ExportedRpc expRpc)
      {
        var bBox = rpcInstance.get_Geometry(new Options()).GetTransformed(rpcInstance.GetTransform().Inverse).GetBoundingBox();
        var bbSize = bBox.Max.ToGlm() - bBox.Min.ToGlm();

        expRpc.BbSize = (vec3) bbSize;
      }
      else
      {
        SetSizeToAabbFalse(modelDefinition);
        static void SetSizeToAabbFalse(ExportedModelDefinition def)
        {
          if (def.Content is ExportedRpc rpc)
          {
            rpc.IgnoreFitAabb = true;
          }

          foreach (var subInstance in def.SubInstances)
          {
            SetSizeToAabbFalse(subInstance.Definition);
          }
        }
      }
    }

    /// <summary>
    /// Asset families are replaced whole. The asset instance goes to the parent collector, an empty
    /// collector and a null definition are pushed to match the pops in OnInstanceEnd, and Skip
    /// stops Revit from emitting the family's geometry.
    /// </summary>
    public RenderNodeAction OnInstanceBegin(InstanceNode node)
    {
      try
      {
        if (TryParseAsset(node, out ExportedModelInstance newInstance))
        {
          _geometryStack.Peek().Add(newInstance);
          _geometryStack.Push(new GeometryCollector());
          _instanceDefinitionStack.Push(null);
          return RenderNodeAction.Skip;
        }

        RevitMultiVersion.SymbolGeometryIdentifier symbolGeometryIdentifier = RevitMultiVersion.GetSymbolGeometryIdentifier(node);
        // The cache shares definitions per symbol geometry. When the out flag is true, an instance
        // pointing at the cached definition is added right away and the node's geometry is
        // skipped. When it is false, Revit proceeds and the collected geometry fills the
        // definition in OnInstanceEnd.
        ExportedModelDefinition instanceDefinition = _instanceDefinitionCache.GetInstanceDefinition(_currentElement, symbolGeometryIdentifier, out bool shouldCollectGeometry);
        if (shouldCollectGeometry && TryConvertToMat4(node.GetTransform(), out dmat4 transformation))
        {
          ExportedModelInstance instance = new ExportedModelInstance
          {
            Id = new ExportId(Guid.NewGuid()), Definition = instanceDefinition, IsLayerVisible = true, IsVisible = true, Transformation = transformation
          };
          _geometryStack.Peek().Add(instance);
        }
        _geometryStack.Push(new GeometryCollector());
        _instanceDefinitionStack.Push(instanceDefinition);
        // If the transform conversion fails while the flag is true, nothing is added, yet the node
        // is still skipped.
        return shouldCollectGeometry ? RenderNodeAction.Skip : RenderNodeAction.Proceed;
      }
      catch (Exception e)
      {
        CaptureException(e);
        throw;
      }
    }

    public void OnInstanceEnd(InstanceNode node)
    {
      try
      {
        // Pops both stacks together so they stay aligned, even when the method then returns early.
        GeometryCollector collector = _geometryStack.Pop();
        ExportedModelDefinition instanceDefinition = _instanceDefinitionStack.Pop();
        if (!collector.HasGeometry)
          return;
        RevitMultiVersion.SymbolGeometryIdentifier symbolGeometryIdentifier = RevitMultiVersion.GetSymbolGeometryIdentifier(node);
        Element symbol = _currentDocument.GetElement(symbolGeometryIdentifier.SymbolId);
        // A missing symbol only produces a warning, and the instance gets FamilyClass.Unknown.
        if (symbol == null)
        {
          _logger.LogWarning($"symbol is null for instance of element with id {_currentElement.Id}");
        }
        // If the transform cannot be converted, the collected geometry is dropped and the cache is
        // not updated.
        if (!TryConvertToMat4(node.GetTransform(), out dmat4 transformation))
          return;
        instanceDefinition = collector.FillModelDefinition(instanceDefinition);
        // Stores the filled definition so later instances of the same symbol geometry can reuse it
        // without collecting geometry again.
        _instanceDefinitionCache.UpdateInstanceDefinition(_currentElement, symbolGeometryIdentifier, instanceDefinition);
        ExportedModelInstance modelInstance = new ExportedModelInstance
        {
          Id = new ExportId(Guid.NewGuid()),
          Definition = instanceDefinition,
          IsLayerVisible = true,
          IsVisible = true,
          Transformation = transformation,
          FamilyClass = symbol != null ? FamilyClassMapping.GetFromCategory(symbol.Category) : FamilyClass.Unknown
        };
        _geometryStack.Peek().Add(modelInstance);
      }
      catch (Exception e)
      {
        CaptureException(e);
        throw;
      }
    }

    public RenderNodeAction OnLinkBegin(LinkNode node)
    {
      try
      {
        _currentDocument = node.GetDocument();
        // The current element at this point is the one whose traversal led into the link. If it is
        // not a RevitLinkInstance, the cast gives null and ids stay unqualified.
        _currentLink = _currentElement as RevitLinkInstance;
        _geometryStack.Push(new GeometryCollector());
        _instanceDefinitionCache.OnLinkBegin(_currentLink);
        _progress.OnLinkBegin(_currentLink);
        return RenderNodeAction.Proceed;
      }
      catch (Exception e)
      {
        CaptureException(e);
        throw;
      }
    }

    public void OnLinkEnd(LinkNode node)
    {
      try
      {
        GeometryCollector collector = _geometryStack.Pop();
        if (collector.HasGeometry)
        {
          // CreateId runs while _currentLink is still set, so the definition id is
          // InvalidElementId qualified by the link.
          ExportedModelDefinition modelDefinition = collector.ToModelDefinition() with {Id = CreateId(ElementId.InvalidElementId)};

          if(TryConvertToMat4(node.GetTransform(), out dmat4 transformation))
          {
            ExportedModelInstance instance = new ExportedModelInstance
            {
              Definition = modelDefinition, Id = new ExportId(_currentLink.Id), IsLayerVisible = true, IsVisible = true, Transformation = transformation,
              IsReadonly = true
            };
            _cache.Elements[instance.Id] = instance;
          }
        }

        // Restores the host context. The current element is set back to the link instance so the
        // OnElementEnd that follows refers to it.
        _currentDocument = _document;
        _currentElement = _currentLink;
        _currentLink = null;
        _instanceDefinitionCache.OnLinkEnd();
        _progress.OnLinkEnd();
      }
      catch (Exception e)
      {
        CaptureException(e);
        throw;
      }
    }

    public RenderNodeAction OnFaceBegin(FaceNode node)
    {
      try
      {
        Face face = node.GetFace();
        // Kept so OnPolymesh can check whether the face is two-sided.
        _currentFace = face;
        return RenderNodeAction.Proceed;
      }
      catch (Exception e)
      {
        CaptureException(e);
        throw;
      }
    }

    public void OnFaceEnd(FaceNode node) => _currentFace = null;

    public void OnRPC(RPCNode node)
    {
      try
      {
        // A node whose transform cannot be converted is dropped and only logged.
        if (!TryConvertToMat4(node.GetTransform(), out dmat4 transformation))
          return;
        Asset excapeAsset = node.GetAsset();
        ExportedRpc rpc = new ExportedRpc
        {
          Guid = excapeAsset.Name.Substring(4),
          HeightInFeet = (float) excapeAsset.GetHeightInFeet()
        };
        ExportedModelDefinition rpcDefinition = new ExportedModelDefinition
        {
          Id = new ExportId(Guid.NewGuid()),
          Content = rpc
        };
        ExportedModelInstance rpcInstance = new ExportedModelInstance
        {
          Definition = rpcDefinition,
          Id = new ExportId(Guid.NewGuid()),
          IsVisible = true,
          IsLayerVisible = true,
          Transformation = transformation
        };
        _geometryStack.Peek().Add(rpcInstance);
      }
      catch (Exception e)
      {
        CaptureException(e);
        throw;
      }
    }

    public void OnLight(LightNode node)
    {
      try
      {
        ExportedComplexLight complexLight = _lightParser.ParseLight(node);
        GeometryCollector currentCollector = _geometryStack.Peek();
        // The id comes from how many sub-instances the collector holds now. The first light in an
        // empty collector gets index 0, and the next light right after it gets 1.
        ExportId currentId = new ExportId(new { LightIndex = currentCollector.ToModelDefinition().SubInstances.Length });
        if (!TryConvertToMat4(node.GetTransform(), out dmat4 transformation))
          return;
        ExportedModelDefinition lightDefinition = new ExportedModelDefinition
        {
          Id = currentId,
          SubInstances = new ExportedModelInstance[] { },
          Content = complexLight
        };
        ExportedModelInstance lightInstance = new ExportedModelInstance
        {
          Id = currentId,
          Definition = lightDefinition,
          Transformation = transformation * LightParser.TransformationToCommonCoordinateSystem,
          IsVisible = true,
          IsLayerVisible = true
        };
        currentCollector.Add(lightInstance);
      }
      catch (Exception e)
      {
        CaptureException(e);
        throw;
      }
    }

    public void OnMaterial(MaterialNode node)
    {
      try
      {
        // Decals are recomputed on every material change, so decals from a previous material never
        // carry over.
        if (node.HasOverriddenAppearance)
        {
          OnDecals(node);
        }
        else
        {
          _currentDecals = null;
        }

        ElementId materialElementId = node.MaterialId;
        if (materialElementId == ElementId.InvalidElementId)
        {
          _currentMaterialId = ExportId.Empty;
          return;
        }
        _currentMaterialId = CreateId(materialElementId);

        // Each material id is resolved into the cache only once. Later nodes with the same id just
        // reuse _currentMaterialId.
        if (_cache.Materials.ContainsKey(_currentMaterialId))
          return;

        if (_currentDocument.GetElement(materialElementId) is Autodesk.Revit.DB.Material revitMaterial)
        {
          _cache.Materials[_currentMaterialId] = _materialSourceSelector.GetMaterialForWorld(revitMaterial, node);
        }
        else
        {
          _currentMaterialId = ExportId.Empty;
          // Add returns false for a pair that has already been logged, which suppresses the
          // repeated warning.
          if (_missingMaterialIds.Add(Tuple.Create(_currentLink?.Id, materialElementId)))
          {
            if (_currentLink != null)
            {
              _logger.LogWarning($"Material {materialElementId} not found in linked project {_currentLink.Id} ({_currentDocument.Title})");
            }
            else
            {
              _logger.LogWarning($"Material {materialElementId} not found");
            }
          }
        }
      }
      catch (Exception e)
      {
        CaptureException(e);
        throw;
      }
    }

    /// <summary>
    /// Parses the overridden appearance into decals. Each decal is keyed by the type id of its
    /// decal element, and its material is written into the cache, overwriting any earlier entry
    /// under that id. Decal records go into the cache only for elements of the host document, not
    /// for elements inside links.
    /// </summary>
    private void OnDecals(MaterialNode node)
    {
      Asset overriddenAppearance = node.GetAppearanceOverride();
      ParsedDecal[] decals = _materialParser.ParseDecals(overriddenAppearance, _currentDocument);
      _currentDecals = decals.Select(decal =>
      {
        ElementId originalMaterialId = _currentDocument.GetElement(decal.Id).GetTypeId();
        ExportId materialId = CreateId(originalMaterialId);
        ExportedDecal exportedDecal = new ExportedDecal();
        exportedDecal.Material = materialId;
        exportedDecal.Position = decal.Position;
        _cache.Materials[materialId] = decal.Material;
        if (_currentLink == null)
        {
          _cache.Decals.Add(decal.Id, originalMaterialId, _currentElement.Id);
        }

        return exportedDecal;
      }).ToArray();
    }

    public void OnPolymesh(PolymeshTopology node)
    {
      try
      {
        Face currentFace = _currentFace;
        // A two-sided face uses the current material on both sides, and a one-sided face gets
        // NoMaterial on its back. A polymesh that arrives with no current face uses the current
        // material on both sides.
        ExportId backId = currentFace != null ? (currentFace.IsTwoSided ? _currentMaterialId : ExportId.NoMaterial) : _currentMaterialId;
        ExportedFace currentMesh = RevitGeometryParser.ParsePolymesh(node) with
        {
          MaterialFront = _currentMaterialId,
          MaterialBack = backId,
          Decals = _currentDecals
        };
        _geometryStack.Peek().Add(currentMesh);
      }
      catch (Exception e)
      {
        CaptureException(e);
        throw;
      }
    }

    /// <summary>
    /// Inside a link, the link instance id is combined with the element id so that equal id numbers
    /// from different documents do not collide in the cache.
    /// </summary>
    private ExportId CreateId(ElementId id)
    {
      if (_currentLink == null)
        return new ExportId(id);
      return new ExportId(new ElementIdInLinkedProject(_currentLink.Id, id));
    }

    /// <summary>
    /// A family instance is a live camera when the camera helper recognises its family. Such
    /// elements are left out of the export.
    /// </summary>
    private bool IsLiveCamera(Element element)
    {
      if (element is FamilyInstance instance && _revitLiveCamera.IsCameraElement(instance.Symbol.Family))
        return true;
      return false;
    }

    private bool TryParseSoundSource(Element element, out ExportedModelInstance soundInstance)
    {
      soundInstance = null;
      // Only family instances whose symbol has exactly this name are parsed as sound. A default
      // parse result or a failed transform returns false, and the element is then traversed as
      // ordinary geometry.
      if (element is FamilyInstance familyInstance && familyInstance.Symbol.Name == "EltadorSoundsource")
      {
        ExportedSound sound = _soundParser.ParseSound(_currentDocument, element.ParametersMap);
        if (sound != default)
        {
          if (!TryConvertToMat4(familyInstance.GetTransform(), out dmat4 transformation))
            return false;
          // The definition id comes from the symbol, so all sound instances of one symbol share
          // it.
          ExportId currentId = CreateId(familyInstance.Symbol.Id);
          ExportedModelDefinition soundDefinition = new ExportedModelDefinition
          {
            Id = currentId,
            SubInstances = new ExportedModelInstance[] { },
            Content = sound
          };
          soundInstance = new ExportedModelInstance
          {
            Id = currentId,
            Definition = soundDefinition,
            IsLayerVisible = true,
            IsVisible = true,
            Transformation = transformation
          };
          return true;
        }
      }
      return false;
    }

    private bool TryParseAsset(InstanceNode node, out ExportedModelInstance assetInstance)
    {
      assetInstance = null;
      ElementId symbolId = RevitMultiVersion.GetSymbolGeometryIdentifier(node).SymbolId;
      // Only symbols that the asset manager can resolve to asset data are handled here. Any other
      // node returns false and is processed as a normal instance.
      if (_currentDocument.GetElement(symbolId) is FamilySymbol symbol && _assetManager.TryGetAssetData(symbol, out (Guid uniqueId, AssetSourceType sourceType) assetData))
      {
        if (!TryConvertToMat4(node.GetTransform(), out dmat4 node2WorldTransform))
          return false;
        bool handFlip = false;
        bool facingFlip = false;
        // Flip flags come from the element being exported. When that element is not a family
        // instance, no flip is applied.
        if (_currentElement is FamilyInstance instance)
        {
          handFlip = instance.HandFlipped;
          facingFlip = instance.FacingFlipped;
        }

        var parametricOptionsData = _assetManager.ReadParametricOptions(_currentElement);

        double scale = _assetManager.ExtractScale(symbol, _currentElement);
        var node2WorldTransform2 = ComposeAssetTransformation(node2WorldTransform, handFlip, facingFlip, scale);
        // The element's link-qualified id is wrapped in AssetId, which gives the asset one id per
        // element.
        ExportId currentId = new ExportId(new AssetId(CreateId(_currentElement.Id)));
        ExportedModelDefinition assetDefinition = new ExportedModelDefinition
        {
          Id = currentId,
          Content = new ExportedAsset
          {
            Id = assetData.uniqueId,
            Source = assetData.sourceType,
          }
        };
        assetInstance = new ExportedModelInstance
        {
          Id = currentId,
          Definition = assetDefinition,
          IsLayerVisible = true,
          IsReadonly = _assetManager.IsLinkedAsset(symbol),
          IsVisible = true,
          Transformation = node2WorldTransform2,
          AssetParametricOptionsData = parametricOptionsData
        };
        return true;
      }

      return false;
    }

    private static readonly dmat4 HandFlipTransform = dmat4.Scale(-1, 1, 1);
    private static readonly dmat4 FacingFlipTransform = dmat4.Scale(1, -1, 1);

    /// <summary>
    /// The flips are multiplied on the right, so they mirror in the family's local frame before the
    /// node transform applies. A hand flip negates x and a facing flip negates y; with both, the
    /// product is diag(-1,-1,1), which is a half turn about z. The scale is then applied by
    /// EltadorAssetManager.GetTransformation.
    /// </summary>
    internal static dmat4 ComposeAssetTransformation(dmat4 nodeTransformation, bool isHandFlipped, bool isFacingFlipped, double scale)
    {
      dmat4 result = nodeTransformation;
      if (isHandFlipped)
      {
        result *= HandFlipTransform;
      }

      if (isFacingFlipped)
      {
        result *= FacingFlipTransform;
      }

      result = EltadorAssetManager.GetTransformation(result, scale);
      return result;
    }

    /// <summary>
    /// A conversion failure is logged together with the current element and reported as false, so
    /// callers drop only that node instead of aborting the whole export.
    /// </summary>
    private bool TryConvertToMat4(Transform transform, out dmat4 transformation)
    {
      transformation = default;
      try
      {
        transformation = transform.ToGlm();
        return true;
      }
      catch (Exception e)
      {
        _logger.LogException(e, "Captured exception for element " + GetCurrentElementInfo(), LogLevel.Error);
      }
      return false;
    }

    /// <summary>
    /// Each capture overwrites the previous one. Every callback rethrows afterwards, so Revit still
    /// sees the exception.
    /// </summary>
    private void CaptureException(Exception e)
    {
      InnerException = ExceptionDispatchInfo.Capture(e);
      _logger.LogError("Captured exception for element " + GetCurrentElementInfo());
    }

    /// <summary>
    /// Describes the current element for log messages. An element with no category shows an empty
    /// category name.
    /// </summary>
    private string GetCurrentElementInfo()
    {
      if (_currentElement == null)
        return "id: <no id>";
      return $"id:{_currentElement.Id}, name: {_currentElement.Name}, category: {_currentElement.Category?.Name}";
    }
  }
}
