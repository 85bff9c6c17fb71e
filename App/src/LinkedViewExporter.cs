/*
 * Decides, while a 3D view is exported across its host document and linked documents, whether an
 * element's component definition may be shared or must be unique. A stack of frames tracks the
 * document being walked, and each frame holds the element ids gathered from the view's section box
 * and intersecting elements. GetInstance checks the top frame: elements in that set, or ones
 * reported as moved, get a fresh Guid-keyed definition. All other elements share definitions
 * cached by link, symbol, phases and room. Callers bracket each link with PushLink and PopFrame.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Autodesk.Revit.DB;

namespace App
{
    internal class LinkedViewExporter
    {
        /// <summary>
        /// Bound once in the static constructor to a FamilyInstance method looked up by name at run
        /// time. It stays null if no such method exists, and WasMoved then returns false.
        /// </summary>
        private static readonly Func<FamilyInstance, bool> wasMoved;

        /// <summary>
        /// The root frame for the view's own document is pushed in the constructor and sits at the
        /// bottom. The top frame is always the document currently being walked.
        /// </summary>
        private readonly Stack<ExportFrame> frames = new Stack<ExportFrame>();
        /// <summary>
        /// Keyed by CacheKey, so definitions are shared only inside one link and never across
        /// links.
        /// </summary>
        private readonly Dictionary<CacheKey, ComponentDefinition> definitions = new Dictionary<CacheKey, ComponentDefinition>();
        private readonly View3D view;
        private readonly ILogger2 logger;

        static LinkedViewExporter()
        {
            // CreateDelegate without a target produces an open-instance delegate, so the
            // FamilyInstance is passed as its only argument.
            var wasMovedMethod = typeof(FamilyInstance).GetMethod(EmbeddedStrings.GetString(13957));
            if (wasMovedMethod != null)
                wasMoved = (Func<FamilyInstance, bool>) Delegate.CreateDelegate(typeof (Func<FamilyInstance, bool>), wasMovedMethod);
        }

        public LinkedViewExporter(View3D view, ILogger2 logger)
        {
            this.view = view;
            this.logger = logger;
            // The host frame uses InvalidElementId as its link id, and CacheKey.ToString leaves
            // that id out.
            var rootStackItem = CreateFrame(ElementId.InvalidElementId, this.view.Document, Transform.Identity);
            frames.Push(rootStackItem);
        }

        private HashSet<ElementId> GetElementIds(Document document, Transform transform)
        {
            var allElements = ViewHelpers.GetSectionBoxElementIds(view, document, transform, logger);
            var additonalElements = ViewHelpers.GetIntersectingElementIds(view, document);
            allElements.UnionWith(additonalElements);

            return allElements;
        }

        /// <summary>
        /// isCached is true only when an earlier call already created the definition under the same
        /// key. A new definition is stored before it is returned, so a later identical key gets
        /// this same object back.
        /// </summary>
        public ComponentDefinition GetInstance(Element element, ElementId symbolId, out bool isCached)
        {
            var rootItem = frames.Peek();
            // A unique Guid key keeps these elements out of the cache entirely, so each call
            // yields a distinct definition.
            if (rootItem.Contains(element) || WasMoved(element))
            {
                isCached = false;
                return new ComponentDefinition {Id = new ElementKey(Guid.NewGuid())};
            }

            // Two elements of the same symbol share a definition only if link, created phase,
            // demolished phase and room all match, for example the same door type in two different
            // rooms gives two keys.
            var key = new CacheKey(rootItem.LinkId, symbolId, element.CreatedPhaseId, element.DemolishedPhaseId, GetRoomId(element));
            ComponentDefinition instance;
            if (this.definitions.TryGetValue(key, out instance))
            {
                isCached = true;
                return instance;
            }

            instance = new ComponentDefinition {Id = new ElementKey(key)};
            this.definitions[key] = instance;

            isCached = false;
            return instance;
        }

        private bool WasMoved(Element element)
        {
            if (wasMoved != null)
            {
                var fi = element as FamilyInstance;
                if (fi != null)
                {
                    return wasMoved(fi);
                }
            }

            return false;
        }

        /// <summary>
        /// The first parameter found wins, and its value is returned as is. InvalidElementId
        /// results only when the element has neither parameter.
        /// </summary>
        private ElementId GetRoomId(Element element)
        {
            var roomIdParameter = element.get_Parameter((BuiltInParameter) (-1140333));
            if (roomIdParameter != null)
                return roomIdParameter.AsElementId();

            roomIdParameter = element.get_Parameter((BuiltInParameter) (-1140334));
            if (roomIdParameter != null)
                return roomIdParameter.AsElementId();

            return ElementId.InvalidElementId;
        }

        public void PushLink(RevitLinkInstance linkInstance)
        {
            var currentItem = CreateFrame(linkInstance.Id, linkInstance.GetLinkDocument(), linkInstance.GetTransform());
            frames.Push(currentItem);
        }

        /// <summary>
        /// Each call must match an earlier PushLink. Popping the root frame empties the stack, and
        /// the next GetInstance then throws from Peek.
        /// </summary>
        public void PopFrame()
        {
            var t = frames.Pop();
        }

        /// <summary>
        /// If gathering ids fails, an UnfilteredFrame takes its place, so every element of that
        /// document gets a unique, uncached definition. When logger is null the failure is not
        /// recorded.
        /// </summary>
        private ExportFrame CreateFrame(ElementId linkId, Document document, Transform transform)
        {
            try
            {
                var allElements = GetElementIds(document, transform);
                return new ExportFrame(linkId, allElements);
            }
            catch (Exception ex)
            {
                if (logger != null)
                    LogWriter.LogException(logger, ex,
                        string.Format("Exception occurred during generating additional elements for {0}.", linkId), 
                        LogLevel.Warning);

                return new UnfilteredFrame(linkId);
            }
        }

        private class ExportFrame
        {
            private readonly ElementId linkId;
            private readonly HashSet<ElementId> elementIds;

            public ExportFrame(ElementId linkId, HashSet<ElementId> elementIds)
            {
                this.linkId = linkId;
                this.elementIds = elementIds;
            }

            public ElementId LinkId
            {
                get { return linkId; }
            }

            public virtual bool Contains(Element element)
            {
                return elementIds.Contains(element.Id);
            }
        }

        /// <summary>
        /// Passes a null id set, which the Contains override never reads.
        /// </summary>
        private class UnfilteredFrame : ExportFrame
        {
            public UnfilteredFrame(ElementId linkId) : base(linkId, null)
            {
            }

            public override bool Contains(Element element)
            {
                return true;
            }
        }

        /// <summary>
        /// Two keys are equal only when all five ids match.
        /// </summary>
        internal struct CacheKey : IEquatable<CacheKey>
        {
            private readonly ElementId linkId;
            private readonly ElementId symbolId;
            private readonly ElementId createdPhaseId;
            private readonly ElementId demolishedPhaseId;
            private readonly ElementId roomId;

            public CacheKey(ElementId linkId, ElementId symbolId, ElementId createdPhaseId, ElementId demolishedPhaseId, ElementId roomId)
            {
                this.linkId = linkId;
                this.symbolId = symbolId;
                this.createdPhaseId = createdPhaseId;
                this.demolishedPhaseId = demolishedPhaseId;
                this.roomId = roomId;
            }

            public ElementId LinkId
            {
                get { return linkId; }
            }

            public ElementId SymbolId
            {
                get { return symbolId; }
            }

            public bool Equals(CacheKey other)
            {
                return LinkId == other.LinkId
                       && SymbolId == other.SymbolId
                       && createdPhaseId == other.createdPhaseId
                       && demolishedPhaseId == other.demolishedPhaseId
                       && roomId == other.roomId;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                if (obj is CacheKey)
                    return Equals((CacheKey) obj);

                return false;
            }

            public override int GetHashCode()
            {
                // Multiply-by-397-and-xor mixes all five id hashes, and unchecked lets the
                // products wrap on overflow instead of throwing.
                unchecked
                {
                    var hashCode = LinkId.GetHashCode();
                    hashCode = (hashCode * 397) ^ SymbolId.GetHashCode();
                    hashCode = (hashCode * 397) ^ createdPhaseId.GetHashCode();
                    hashCode = (hashCode * 397) ^ demolishedPhaseId.GetHashCode();
                    hashCode = (hashCode * 397) ^ roomId.GetHashCode();
                    return hashCode;
                }
            }

            /// <summary>
            /// The symbol id is always written. Link, phase and room parts are added only when they
            /// hold a valid id, and phases appear as a pair if either one is set.
            /// </summary>
            public override string ToString()
            {
                var result = new StringBuilder();
                result.Append(string.Format(EmbeddedStrings.GetString(33502), SymbolId));

                if (LinkId != ElementId.InvalidElementId)
                    result.Append(string.Format(EmbeddedStrings.GetString(33509), LinkId));

                if (createdPhaseId != ElementId.InvalidElementId || demolishedPhaseId != ElementId.InvalidElementId)
                    result.Append(string.Format(EmbeddedStrings.GetString(33524), createdPhaseId, demolishedPhaseId));

                if (roomId != ElementId.InvalidElementId)
                    result.Append(string.Format(EmbeddedStrings.GetString(33571), roomId));

                return result.ToString();
            }
        }
    }
}
