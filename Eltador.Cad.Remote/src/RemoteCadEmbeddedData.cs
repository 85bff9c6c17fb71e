/*
 * Mirrors a remote document's embedded data as a proxy that holds eight ICadEmbeddedDataObjects
 * collections. GetAllObjects fixes their order, and both the factory writer and
 * BindToDocumentsAsync walk that order. The factory reader takes the references back in the same
 * order, so adding or reordering a collection means changing GetAllObjects and the reader
 * together. Configure registers this type and then RemoteCadEmbeddedDataObjects.
 */
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Remote;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Eltador.Remote.BinaryReaderWriterExtensions;
using static Eltador.Remote.RemoteLogicConfiguratorExtensions;
using static Eltador.Remote.RemoteLogicConfiguratorExtensions.RemoteLogicConfigurator<
               Eltador.Cad.EmbeddedData.ICadEmbeddedData,
               Eltador.Cad.Remote.RemoteCadEmbeddedData>;

namespace Eltador.Cad.Remote;

public class RemoteCadEmbeddedData : RemoteProxy<ICadEmbeddedData>, ICadEmbeddedData
{
   public required ICadEmbeddedDataObjects EltadorViews { get; init; }

   public required ICadEmbeddedDataObjects VisualSettingPresets { get; init; }

   public required ICadEmbeddedDataObjects CollaborationIssues { get; init; }

   public required ICadEmbeddedDataObjects SiteContextConfiguration { get; init; }

   public required ICadEmbeddedDataObjects SiteContextData { get; init; }

   public required ICadEmbeddedDataObjects BuildingPerformance { get; init; }

   public required ICadEmbeddedDataObjects RoomDetection { get; init; }

   public required ICadEmbeddedDataObjects LightPresets { get; init; }

   /// <summary>
   /// This fixed sequence defines the wire order of the factory message. It works on any
   /// ICadEmbeddedData, so the sending side can use it on the real target.
   /// </summary>
   private static IEnumerable<ICadEmbeddedDataObjects> GetAllObjects(ICadEmbeddedData data)
   {
      yield return data.EltadorViews;
      yield return data.VisualSettingPresets;
      yield return data.CollaborationIssues;
      yield return data.SiteContextConfiguration;
      yield return data.SiteContextData;
      yield return data.BuildingPerformance;
      yield return data.RoomDetection;
      yield return data.LightPresets;
   }

   /// <summary>
   /// Binds the collections one after another, awaiting each before starting the next. Every
   /// collection must be a RemoteCadEmbeddedDataObjects, because Cast throws InvalidCastException
   /// when it reaches one that is not.
   /// </summary>
   public async Task BindToDocumentsAsync(ICadDocuments documents)
   {
      foreach (var obj in GetAllObjects(this).Cast<RemoteCadEmbeddedDataObjects>())
      {
         await obj.BindToDocumentsAsync(documents);
      }
   }

   public static void Configure(IRemoteLogicConfigurator logic)
   {
      var type = logic.DefineType<ICadEmbeddedData, RemoteCadEmbeddedData>();
      type.Factory(MethodIds.Cad_EmbeddedData_Initialize,
             (response, target) =>
             {
                // Writes one reference per collection with no count in front, so the reader
                // depends on there being exactly eight.
                foreach (var obj in GetAllObjects(target))
                {
                   response.WriteReference(obj);
                }
             },
             async response =>
             {
                // The reads must follow GetAllObjects order. Swapping two of these lines would
                // assign the wrong collection to a property without raising any error.
                var eltadorViews = await response.ReadReferenceAsync<ICadEmbeddedDataObjects>();
                var visualSettingPresets = await response.ReadReferenceAsync<ICadEmbeddedDataObjects>();
                var collaborationIssues = await response.ReadReferenceAsync<ICadEmbeddedDataObjects>();
                var siteContextConfiguration = await response.ReadReferenceAsync<ICadEmbeddedDataObjects>();
                var siteContextData = await response.ReadReferenceAsync<ICadEmbeddedDataObjects>();
                var buildingPerformance = await response.ReadReferenceAsync<ICadEmbeddedDataObjects>();
                var roomDetection = await response.ReadReferenceAsync<ICadEmbeddedDataObjects>();
                var lightPresets = await response.ReadReferenceAsync<ICadEmbeddedDataObjects>();
                // All eight properties are required, so this initializer must set every one of
                // them to compile.
                return new RemoteCadEmbeddedData
                {
                   EltadorViews = eltadorViews,
                   VisualSettingPresets = visualSettingPresets,
                   CollaborationIssues = collaborationIssues,
                   SiteContextConfiguration = siteContextConfiguration,
                   SiteContextData = siteContextData,
                   BuildingPerformance = buildingPerformance,
                   RoomDetection = roomDetection,
                   LightPresets = lightPresets
                };
             });

      RemoteCadEmbeddedDataObjects.Configure(logic);
   }
}
