/*
 * Decides when element instances can share one exported model definition, so that a family
 * symbol's geometry is exported once and reused. A stack of per-document caches tracks whether
 * export is currently in the host document or inside a link; OnLinkBegin and OnLinkEnd must be
 * paired around each link so the stack top matches the element being exported. Each per-document
 * cache holds element ids excluded from sharing: elements ViewUtils reports as cut in the view and
 * elements behind decals. Shared definitions live in one dictionary across all documents, keyed by
 * link id, symbol geometry, created and demolished phases and system type, while excluded elements
 * get a new definition with a random Guid id each time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.Revit.DB;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Revit.Plugin.RenderingSync
{
	internal class InstanceDefinitionCache
	{
		private readonly ILogger _logger;
		private readonly View3D _view;
		/// <summary>
		/// The bottom entry is the host document, pushed by the constructor with InvalidElementId
		/// as link id; the top is the document now being exported.
		/// </summary>
		private readonly Stack<PerDocumentCache> _stack = new Stack<PerDocumentCache>();
		/// <summary>
		/// Shared by every stack level and never cleared, so definitions from a link remain
		/// available after OnLinkEnd.
		/// </summary>
		private readonly Dictionary<CacheKey, ExportedModelDefinition> _definitions = new Dictionary<CacheKey, ExportedModelDefinition>();

		public InstanceDefinitionCache(View3D view, ILogger logger)
		{
			_view = view;
			_logger = logger;
			// The host document uses the identity transform and InvalidElementId as its link id.
			var cache = GetPerDocumentCache(ElementId.InvalidElementId, view.Document, Transform.Identity);
			_stack.Push(cache);
		}

		private HashSet<ElementId> GetNonCacheableElements(Document document, Transform transform)
		{
			HashSet<ElementId> elementIds = ViewUtils.GetCutElements(_view, document, transform, _logger);

			HashSet<ElementId> transparentElements = ViewUtils.GetElementsBehindDecals(_view, document);
			elementIds.UnionWith(transparentElements);

			return elementIds;
		}

		/// <param name="element">The element to look up</param>
		/// <param name="symbolGeometryId">The symbol ID of the geometry (use ElementId.InvalidElementId for system families). <see cref="RevitMultiVersion.GetGeometrySymbol"/></param>
		/// <param name="wasInCache">whether a cache entry already existed for the combination of element / symbol</param>
		/// <returns>A definition object to assign exported geometry to</returns>
		public ExportedModelDefinition GetInstanceDefinition(Element element, RevitMultiVersion.SymbolGeometryIdentifier symbolGeometryId, out bool wasInCache)
		{
			// Peek uses the document currently on top of the stack.
			var cache = _stack.Peek();

			// Excluded elements, family instances whose geometry differs from their symbol's, and
			// system families with no symbol id all bypass sharing; their Guid-based id makes
			// UpdateInstanceDefinition ignore them later.
			if (cache.IsNonCacheableElement(element) || HasModifiedGeometry(element) || symbolGeometryId.SymbolId == ElementId.InvalidElementId)
			{
				wasInCache = false;
				return new ExportedModelDefinition {Id = new ExportId(Guid.NewGuid())};
			}

			// Two instances of one symbol in the same link with equal phases and system type get
			// equal keys; a different demolished phase gives a separate definition.
			var key = new CacheKey(cache.LinkId, symbolGeometryId, element.CreatedPhaseId, element.DemolishedPhaseId, GetSystemType(element));
			if (_definitions.TryGetValue(key, out var definition))
			{
				wasInCache = true;
				return definition;
			}

			// The id wraps the key itself, which is how UpdateInstanceDefinition recognises
			// shareable definitions; the entry is stored before geometry is filled, so a second
			// lookup returns this same object with wasInCache true.
			definition = new ExportedModelDefinition {Id = new ExportId(key)};
			_definitions[key] = definition;

			wasInCache = false;
			return definition;
		}

		/// <summary>
		/// Called once a definition is finished, so that it can be reused the next time this element shows up.
		/// </summary>
		public void UpdateInstanceDefinition(Element element, RevitMultiVersion.SymbolGeometryIdentifier symbolGeometryId, ExportedModelDefinition definition)
		{
			// Only definitions whose ExportId wraps a CacheKey are stored; the key is rebuilt from
			// the current stack top, so this must be called before the OnLinkEnd of the link the
			// element belongs to.
			if (definition.Id.Id is CacheKey)
			{
				var cache = _stack.Peek();
				var key = new CacheKey(cache.LinkId, symbolGeometryId, element.CreatedPhaseId, element.DemolishedPhaseId, GetSystemType(element));
				_definitions[key] = definition;
			}
		}

		private bool HasModifiedGeometry(Element element)
		{
			return element is FamilyInstance instance && instance.HasModifiedGeometry();
		}

		/// <summary>
		/// This can change the geometry of system families, since it means the connection geometry is included
		/// </summary>
		private ElementId GetSystemType(Element element)
		{
			// The duct system type is checked first; the piping parameter is read only when the
			// element has no duct parameter, and InvalidElementId results when it has neither.
			var parameter = element.get_Parameter((BuiltInParameter)(-1140333)); // RBS_DUCT_SYSTEM_TYPE_PARAM 
			if (parameter != null)
				return parameter.AsElementId();

			parameter = element.get_Parameter((BuiltInParameter)(-1140334)); // RBS_PIPING_SYSTEM_TYPE_PARAM
			return parameter != null ? parameter.AsElementId() : ElementId.InvalidElementId;
		}

		public void OnLinkBegin(RevitLinkInstance link)
		{
			var cache = GetPerDocumentCache(link.Id, link.GetLinkDocument(), link.GetTransform());
			_stack.Push(cache);
		}

		public void OnLinkEnd()
		{
			_stack.Pop();
		}

		private PerDocumentCache GetPerDocumentCache(ElementId linkId, Document document, Transform transformation)
		{
			// Any exception while building the excluded set turns off sharing for that document
			// only, instead of stopping the export.
			try
			{
				HashSet<ElementId> nonCacheableElements = GetNonCacheableElements(document, transformation);
				return new PerDocumentCache(linkId, nonCacheableElements);
			}
			catch (Exception ex)
			{
				_logger?.LogException(ex, $"Error retrieving cacheable elements, disabling caching for '{linkId}':");
				// The disabled cache passes a null set, which its override never reads.
				return new DisabledPerDocumentCache(linkId);
			}
		}

		private class PerDocumentCache
		{
			private readonly HashSet<ElementId> _nonCacheableElements;

			public ElementId LinkId { get; }

			public PerDocumentCache(ElementId linkId, HashSet<ElementId> nonCacheableElements)
			{
				LinkId = linkId;
				_nonCacheableElements = nonCacheableElements;
			}

			public virtual bool IsNonCacheableElement(Element element)
			{
				return _nonCacheableElements.Contains(element.Id);
			}
		}

		private class DisabledPerDocumentCache : PerDocumentCache
		{
			public DisabledPerDocumentCache(ElementId linkId) : base(linkId, null) { }
			/// <summary>
			/// Every element of a document whose excluded set could not be built gets its own fresh
			/// definition.
			/// </summary>
			public override bool IsNonCacheableElement(Element element) => true;
		}

		/// <summary>
		/// Value key for shared definitions; LinkId is part of it so identical symbols in different
		/// links do not share a definition.
		/// </summary>
		internal readonly struct CacheKey : IEquatable<CacheKey>
		{
			public ElementId LinkId { get; }
			public ElementId SymbolId => _symbolGeometryId.SymbolId;

			private readonly RevitMultiVersion.SymbolGeometryIdentifier _symbolGeometryId;
			private readonly ElementId _phaseCreatedId;
			private readonly ElementId _phaseDestroyedId;
			private readonly ElementId _systemTypeId;

			public CacheKey(ElementId linkId, RevitMultiVersion.SymbolGeometryIdentifier symbolGeometryId, ElementId phaseCreatedId, ElementId phaseDestroyedId, ElementId systemTypeId)
			{
				LinkId = linkId;
				_symbolGeometryId = symbolGeometryId;
				_phaseCreatedId = phaseCreatedId;
				_phaseDestroyedId = phaseDestroyedId;
				_systemTypeId = systemTypeId;
			}

			public bool Equals(CacheKey other)
			{
				return LinkId == other.LinkId
					   && _symbolGeometryId.Equals(other._symbolGeometryId)
					   && _phaseCreatedId == other._phaseCreatedId
					   && _phaseDestroyedId == other._phaseDestroyedId
					   && _systemTypeId == other._systemTypeId;
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj)) return false;
				return obj is CacheKey key && Equals(key);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					// Each part is folded in by multiplying by 397 and XOR-ing; unchecked lets the
					// multiplication wrap on overflow instead of throwing in a checked context.
					int hashCode = LinkId.GetHashCode();
					hashCode = (hashCode * 397) ^ _symbolGeometryId.GetHashCode();
					hashCode = (hashCode * 397) ^ _phaseCreatedId.GetHashCode();
					hashCode = (hashCode * 397) ^ _phaseDestroyedId.GetHashCode();
					hashCode = (hashCode * 397) ^ _systemTypeId.GetHashCode();
					return hashCode;
				}
			}

			/// <summary>
			/// Parts equal to InvalidElementId are omitted, so a host-document key with no phases
			/// or system type prints only the symbol geometry id.
			/// </summary>
			public override string ToString()
			{
				StringBuilder s = new StringBuilder();
				s.Append($"{_symbolGeometryId}");
				if (LinkId != ElementId.InvalidElementId)
					s.Append($" in {LinkId}");
				if (_phaseCreatedId != ElementId.InvalidElementId || _phaseDestroyedId != ElementId.InvalidElementId)
					s.Append($" exists from {_phaseCreatedId} to {_phaseDestroyedId}");
				if (_systemTypeId != ElementId.InvalidElementId)
					s.Append($" with system type {_systemTypeId}");
				return s.ToString();
			}
		}
	}
}
