/*
 * Exposes one Archicad element's properties as BIM info. GetAllInfoAsync hands CollectAllInfo to
 * the CAD dispatcher, which checks document access and then asks the host API to report each
 * property through typed callbacks that append to one list. Name, category and instance ids are
 * read straight from the stored definition.
 */
using Eltador.Archicad.ArchicadApi;
using static Eltador.Archicad.ArchicadApi.HostApi;
using Eltador.Archicad.Plugin.Documents;
using Eltador.Cad.Bim;
using Eltador.Cad.Documents;
using Eltador.Cad.FlatWorld;
using Eltador.Marshaling;
using Eltador.Threading;

namespace Eltador.Archicad.Plugin.Bim;

public class ArchicadBimElement : IBimElement
{
    private readonly ICadDocument _document;
    private readonly ICadDispatcher _dispatcher;
    private readonly IHostApi _hostApi;
    private readonly ArchichadBimElementDefinition _definition;

    public string Name => _definition.Name;
    public string CategoryName => _definition.CategoryName;
    public FlatWorldContentInstanceId[] AssociatedInstanceIds => _definition.AssociatedInstanceIds;

    private Guid Guid => _definition.Id;

    public ArchicadBimElement(
        ICadDocument document,
        ICadDispatcher dispatcher,
        IHostApi hostApi,
        ArchichadBimElementDefinition archichadBimElementDefinition)
    {
        _document = document;
        _dispatcher = dispatcher;
        _hostApi = hostApi;
        _definition = archichadBimElementDefinition;
    }

    /// <summary>
    /// Collection runs through the dispatcher with DispatchSource.Internal rather than on the
    /// calling thread. CollectAllInfo verifies document access before it touches the host API.
    /// </summary>
    public async Task<BimInfo[]> GetAllInfoAsync()
    {
        return await _dispatcher.InvokeAsync(CollectAllInfo, DispatchSource.Internal);
    }

    /// <summary>
    /// Maps the measure type of a double property to a unit: None and UndefinedMeasure both give
    /// NONE, and Length gives LENGTH_METERS. Any other value throws ArgumentOutOfRangeException,
    /// which aborts the whole collection.
    /// </summary>
    private static BimInfoUnit ToUnit(API_PropertyMeasureType measureType)
    {
        return measureType switch
        {
            API_PropertyMeasureType.None => BimInfoUnit.NONE,
            API_PropertyMeasureType.UndefinedMeasure => BimInfoUnit.NONE,
            API_PropertyMeasureType.Length => BimInfoUnit.LENGTH_METERS,
            API_PropertyMeasureType.Angle => BimInfoUnit.ANGLE_RADIANS,
            API_PropertyMeasureType.Area => BimInfoUnit.AREA_SQUARE_METERS,
            API_PropertyMeasureType.Volume => BimInfoUnit.VOLUME_CUBIC_METERS,
            _ => throw new ArgumentOutOfRangeException(nameof(measureType), measureType, null)
        };
    }

    private BimInfo[] CollectAllInfo()
    {
        _document.VerifyAccess();
        
        var bimInfos = new List<BimInfo>();

        // Copied to a local because the host call takes the id by ref, and a property cannot be
        // passed by ref.
        var guid = Guid;
        // There is one callback per value kind: int, double with its unit, bool, string and Guid.
        // Each adds a BimInfo of the matching type, in the order the host reports the properties.
        _hostApi.ACWAPI_GetPropertiesForElement(
            ref guid,
            (name, groupName, value) => bimInfos.Add(new BimInfo<int> {Name = name, TypedValue = value, GroupName = groupName}),
            (name, groupName, value, type) => bimInfos.Add(new BimInfo<double> {Name = name, TypedValue = value, Unit = ToUnit(type), GroupName = groupName}),
            (name, groupName, value) => bimInfos.Add(new BimInfo<bool> {Name = name, TypedValue = (bool) value, GroupName = groupName}),
            (name, groupName, value) => bimInfos.Add(new BimInfo<string> {Name = name, TypedValue = value, GroupName = groupName}),
            (string name, string groupName, in Guid value) => bimInfos.Add(new BimInfo<Guid> {Name = name, TypedValue = value, GroupName = groupName})
        );

        return bimInfos.ToArray();
    }
}
