/*
 * Wraps a Revit element as a BIM element exposing its name, category and parameter values.
 * GetAllInfoAsync runs GetBimInfos through the CAD dispatcher, and GetBimInfos first verifies
 * document access. It then reads the element's own parameters followed by those of its type, using
 * the symbol for family instances. Each parameter is converted by storage type into a typed
 * BimInfo. Element-id parameters that don't resolve yield null and are filtered out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Eltador.Cad;
using Eltador.Cad.Bim;
using Eltador.Cad.Documents;
using Eltador.Cad.FlatWorld;
using Eltador.Localization;
using Eltador.Revit.Plugin.Documents;
using Eltador.Threading;

namespace Eltador.Revit.Plugin.Bim
{
    public class RevitBimElement : IBimElement
    {
        private readonly Element _element;
        private readonly ICadDispatcher _dispatcher;
        private readonly ICadDocument _document;
        
        public string Name { get; }
        public string CategoryName { get; }

        public FlatWorldContentInstanceId[] AssociatedInstanceIds { get; }

        public RevitBimElement(Element element, ICadDispatcher dispatcher, ICadDocument document, FlatWorldContentInstanceId[] associatedInstanceIds)
        {
            _element = element;
            _dispatcher = dispatcher;
            _document = document;
            Name = _element.Name;
            // Elements without a category fall back to a localized uncategorized label instead of
            // a null name.
            CategoryName = _element.Category?.Name ?? global::Eltador.Localization.Bim.Bim_Category_Uncategorized;
            AssociatedInstanceIds = associatedInstanceIds;
        }

        public async Task<BimInfo[]> GetAllInfoAsync()
        {
            return await _dispatcher.InvokeAsync(GetBimInfos, DispatchSource.Internal);
        }

        private BimInfo[] GetBimInfos()
        {
            ((RevitDocument)_document).VerifyAccess();

            // The element may have been deleted or invalidated after this wrapper was created, so
            // reading it would fail; this throws ObjectInvalidException instead.
            if (!_element.IsValidObject)
            {
                throw new ObjectInvalidException(this);
            }

            var document = _element.Document;
            var elementInfos = GetBimInfosFor(_element, document);
            // For a family instance its symbol supplies the type parameters. For other elements
            // the type is looked up by type id, and a missing type simply adds nothing.
            if (_element is FamilyInstance familyInstance)
            {
                elementInfos = elementInfos.Concat(GetBimInfosFor(familyInstance.Symbol, document));
            }
            else
            {
                var elementType = document.GetElement(_element.GetTypeId());
                if (elementType != null)
                {
                    elementInfos = elementInfos.Concat(GetBimInfosFor(elementType, document));
                }
            }

            // Evaluating the lazy query here makes every parameter read happen within this
            // dispatched call.
            return elementInfos.Where(b => b != null).ToArray();
        }

        private static IEnumerable<BimInfo> GetBimInfosFor(Element element, Document document)
        {
            // The Parameters collection is non-generic, so OfType yields typed Parameter items.
            return element.Parameters
                .OfType<Parameter>()
                .Select(parameter => ConvertToBimInfo(parameter, document));
        }

        private static BimInfo ConvertToBimInfo(Parameter parameter, Document document)
        {
            // None and any unlisted storage type both use the parameter's display string.
            return parameter.StorageType switch
            {
                StorageType.Integer => ToIntBimInfo(parameter),
                StorageType.Double => ToDoubleBimInfo(parameter),
                StorageType.String => ToStringBimInfo(parameter),
                StorageType.ElementId => ToElementNameBimInfo(parameter, document),
                StorageType.None => ToDefaultBimInfo(parameter),
                _ => ToDefaultBimInfo(parameter)
            };
        }

        private static BimInfo<int> ToIntBimInfo(Parameter parameter)
        {
            return CreateBimInfo(parameter, parameter.AsInteger(), BimInfoUnit.NONE);
        }

        private static BimInfo<double> ToDoubleBimInfo(Parameter parameter)
        {
            var specification = parameter.GetUnitSpecification();
            // The raw value is stored in Revit internal units and is converted into the unit given
            // by the parameter's specification, so it is paired with the matching unit from
            // GetBimInfoUnit.
            var actualValue = UnitUtils.ConvertFromInternalUnits(parameter.AsDouble(), (ForgeTypeId)specification);

            return CreateBimInfo(parameter, actualValue, parameter.GetBimInfoUnit());
        }

        private static BimInfo<string> ToStringBimInfo(Parameter parameter)
        {
            return CreateBimInfo(parameter, parameter.AsString(), BimInfoUnit.NONE);
        }

        private static BimInfo<string> ToElementNameBimInfo(Parameter parameter, Document document)
        {
            // An element id that does not resolve, such as an empty reference, gives null here;
            // the null result is removed by the filter in GetBimInfos.
            var linkedElement = document.GetElement(parameter.AsElementId());
            if (linkedElement != null)
            {
                return CreateBimInfo(parameter, linkedElement.Name, BimInfoUnit.NONE);
            }

            return null;
        }

        private static BimInfo<string> ToDefaultBimInfo(Parameter parameter)
        {
            return CreateBimInfo(parameter, parameter.AsValueString(), BimInfoUnit.NONE);
        }

        private static BimInfo<T> CreateBimInfo<T>(Parameter parameter, T value, BimInfoUnit unit)
        {
            var definition = parameter.Definition;
            return new BimInfo<T>
            {
                Name = definition.Name,
                GroupName = RevitMultiVersion.GetGroupName(definition),
                TypedValue = value,
                Unit = unit
            };
        }
    }
}
