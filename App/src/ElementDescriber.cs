/*
 * Builds a readable label for an ElementKey by switching on the runtime type of its Id. A plain
 * element id is looked up in the current document, and a linked id is looked up through the link
 * instance's own document. The id, element, category name and element name are formatted into one
 * embedded format string. Cache keys are turned into a new ElementKey and described recursively. A
 * failed lookup or an unmatched id type falls back to value.ToString().
 */
using App;
using Autodesk.Revit.DB;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Markup;


namespace App
{
    public class ElementDescriber : ElementDescriberBase
    {
        private readonly IViewTarget _manager;

        public ElementDescriber(IViewTarget manager)
        {
            _manager = manager;
        }
        
        public string Describe(ElementKey value)
        {
            switch (value.Id)
            {
                // Guid ids get a fixed embedded string with no document lookup.
                case Guid _:
                    return EmbeddedStrings.GetString(3529);

                case ElementId id:
                    Autodesk.Revit.DB.ElementId ElemTypeID = id;
                    // A null CurrentDocument or a missing element leaves ted null, so the case
                    // breaks to the ToString fallback.
                    Autodesk.Revit.DB.Element ted = _manager.CurrentDocument?.GetElement(ElemTypeID);
                    if (ted is { })
                    {
                        return string.Format(EmbeddedStrings.GetString(3548), ElemTypeID, ted, ted.Category?.Name, ted.Name);
                    }
                    break;

                case LinkedElementKey link:
                    LinkedElementKey linkedId = link;
                    // Both lookups must succeed: the link id must resolve to a RevitLinkInstance
                    // in the host document, and that link's document must be loaded and contain
                    // the element.
                    if (_manager.CurrentDocument?.GetElement(linkedId.LinkedProjectId) is RevitLinkInstance linkInstance && linkInstance.GetLinkDocument()?.GetElement(linkedId.ElementId) is Element linkedType)
                    {
                        return string.Format(EmbeddedStrings.GetString(3548), linkedId, linkedType, linkedType.Category?.Name, linkedType.Name);
                    }
                    break;

                case LinkedViewExporter.CacheKey dataPath:
                    LinkedViewExporter.CacheKey datapath = dataPath;
                    // An invalid LinkId marks the symbol as living in the host document; otherwise
                    // it is described as a linked element.
                    if (datapath.LinkId != Autodesk.Revit.DB.ElementId.InvalidElementId)
                    {
                        return Describe(new ElementKey(new LinkedElementKey(datapath.LinkId, datapath.SymbolId)));
                    }
                    return Describe(new ElementKey(datapath.SymbolId));
            }
            return value.ToString();
        }
    }
}
