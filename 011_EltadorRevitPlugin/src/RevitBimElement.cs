/*
 * Reads the parameters of one Revit element, plus those of its type, as a flat list of records
 * holding name, group, value and unit. GetAllInfoAsync hands the work to the Revit API dispatcher.
 * The dispatched GetBimInfos first checks that the owning document is still open and the element
 * still valid, then reads the parameters. Each parameter is converted according to its storage
 * type, and conversions that yield null are dropped from the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Eltador.Cad;
using Eltador.Cad.Bim;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Localization;
using Eltador.Revit.Plugin.Revit;
using BimInfoUnit = Eltador.Cad.Bim.BimInfoUnit;
using Parameter = Autodesk.Revit.DB.Parameter;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Provides access to a revit element that is synchronized with Eltador.
    /// </summary>
    public class RevitBimElement : IBimElement
    {
        /// <inheritdoc />
        public string Name { get; private set; }

        /// <inheritdoc />
        public string? CategoryName { get; private set; }

        /// <inheritdoc />
        public TreePath[] PathsToGeometry { get; private set; }

        private readonly Element _element;

        private readonly IRevitApiDispatcher _dispatcher;

        private readonly ICadDocument _document;

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitBimElement"/> class.
        /// </summary>
        /// <param name="document">CAD document.</param>
        /// <param name="element">Revit document element.</param>
        /// <param name="dispatcher">Revit API dispatcher.</param>
        /// <param name="pathsToGeometry">Paths leading to the element's geometry within the exported world.</param>
        public RevitBimElement(Element element, IRevitApiDispatcher dispatcher, ICadDocument document, TreePath[] pathsToGeometry)
        {
            _element = element;
            _dispatcher = dispatcher;
            _document = document;

            // Name and category are captured only here, so later changes in Revit are not
            // reflected. Elements without a category get the localized uncategorized label.
            Name = _element.Name;
            CategoryName = _element.Category?.Name ?? Bim.Bim_Category_Uncategorized;
            PathsToGeometry = pathsToGeometry;
        }

        /// <inheritdoc />
        public async Task<BimInfo[]> GetAllInfoAsync()
        {
            // Parameter reads run through the dispatcher rather than directly on the calling
            // thread, and the dispatched result is awaited and returned.
            return await _dispatcher.InvokeAsync(GetBimInfos, DispatchSource.External);
        }

        private BimInfo[] GetBimInfos()
        {
            ((RevitDocument)_document).VerifyAccess();

            // A deleted or otherwise invalid element is reported as ObjectInvalidException before
            // any parameter is touched.
            if (_element.IsValidObject == false)
                throw new ObjectInvalidException(this);

            Document document = _element.Document;

            IEnumerable<BimInfo?> bimInfos = GetBimInfosFor(_element, document);

            // Family instances take their type parameters from Symbol. Other elements look up
            // their type by id, and when that lookup returns null they contribute only their own
            // parameters.
            if (_element is FamilyInstance instance)
                bimInfos = bimInfos.Concat(GetBimInfosFor(instance.Symbol, document));
            else
            {
                Element? type = document.GetElement(_element.GetTypeId());
                if (type != null)
                    bimInfos = bimInfos.Concat(GetBimInfosFor(type, document));
            }

            // This removes null entries, which come from element-id parameters whose target
            // element is not found. The lazily concatenated sequences are evaluated here, inside
            // the dispatched call.
            return bimInfos.Where(b => b != null).ToArray()!;
        }

        /// <summary>
        /// Gets all bim info for a given element.
        /// </summary>
        /// <param name="element">Element to get infos for.</param>
        /// <param name="document">Element's document.</param>
        private static IEnumerable<BimInfo?> GetBimInfosFor(Element element, Document document)
        {
            // Parameters is a non-generic set, so OfType<Parameter> produces a typed sequence.
            // Conversion happens only when the sequence is enumerated.
            return element.Parameters
                .OfType<Parameter>()
                .Select(parameter => ConvertToBimInfo(parameter, document));
        }

        private static BimInfo? ConvertToBimInfo(Parameter parameter, Document document)
        {
            // Storage types not listed here, as well as StorageType.None, fall back to the
            // parameter's display string.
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
            return CreateBimInfo(parameter, parameter.AsInteger(), BimInfoUnit.Unitless);
        }

        private static BimInfo<double> ToDoubleBimInfo(Parameter parameter)
        {
            var specification = RevitMultiVersionUnitExtensions.GetUnitSpecification(parameter);
            // Revit stores doubles in internal units, so the raw value is converted using the
            // parameter's unit specification. The unit attached to the record is looked up
            // separately.
            double convertedValue = UnitUtils.ConvertFromInternalUnits(parameter.AsDouble(), (DisplayUnitType)specification);

            return CreateBimInfo(parameter, convertedValue, RevitMultiVersionUnitExtensions.GetBimInfoUnit(parameter));
        }

        private static BimInfo<string> ToStringBimInfo(Parameter parameter)
        {
            return CreateBimInfo(parameter, parameter.AsString(), BimInfoUnit.Unitless);
        }

        private static BimInfo<string>? ToElementNameBimInfo(Parameter parameter, Document document)
        {
            // Element-id parameters are reported by the referenced element's name, not by the raw
            // id.
            var element = document.GetElement(parameter.AsElementId());
            if (element is null)
                return null;

            return CreateBimInfo(parameter, element.Name, BimInfoUnit.Unitless);
        }

        private static BimInfo<string>? ToDefaultBimInfo(Parameter parameter)
        {
            return CreateBimInfo(parameter, parameter.AsValueString(), BimInfoUnit.Unitless);
        }

        private static BimInfo<T> CreateBimInfo<T>(Parameter parameter, T value, BimInfoUnit unit)
        {
            var definition = parameter.Definition;

            // The record's name comes from the parameter definition, and its group name comes from
            // RevitMultiVersion.GetGroupName.
            return new()
            {
                Name = definition.Name,
                GroupName = RevitMultiVersion.GetGroupName(definition),
                TypedValue = value,
                Unit = unit
            };
        }
    }
}
