/*
 * Builds a text summary of how many instances of each exported model were sent.
 * CombineConfigurations merges the per-configuration sent models into counts per model definition.
 * FormatSummary then lists the 20 most used definitions by count, each with its formatted id and a
 * content description from ContentToIdString.
 */
using static Eltador.WorldTransfer.EltadorView;
using Eltador.Cad.ExportedWorld;
using Eltador.WorldExport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Eltador.WorldTransfer
{
    public class WorldStats
    {
        private readonly IEltadorUiDispatcher _eltadorDispatcher;
        private readonly ILogger _logger;
        private readonly IExportIdFormatter _exportIdFormatter;

        public WorldStats(IEltadorUiDispatcher eltadorDispatcher, ILogger logger, IExportIdFormatter exportIdFormatter)
        {
            _eltadorDispatcher = eltadorDispatcher;
            _logger = logger;
            _exportIdFormatter = exportIdFormatter;
        }

        private Dictionary<ExportedModelDefinition, int> CombineConfigurations(Dictionary<ConfiguredModelDefinition, SentModel> sentModels)
        {
            var instanceCounts = new Dictionary<ExportedModelDefinition, int>();

            foreach (var sentModel in sentModels)
            {
                // Entries without a sent model contribute nothing.
                if (sentModel.Value is null)
                {
                    continue;
                }

                var model = sentModel.Key.Definition;
                // For a definition seen for the first time, TryGetValue leaves the count at 0.
                instanceCounts.TryGetValue(model, out var instanceCount);

                // Configurations that share a definition add up. Example: two configurations of
                // one definition with usage counts 3 and 5 give 8.
                instanceCounts[model] = instanceCount + sentModel.Value.UsageCount;
            }

            return instanceCounts;
        }

        private string FormatSummary(Dictionary<ExportedModelDefinition, int> instanceCounts, int numConfigurations)
        {
            var sb = new StringBuilder();

            // numConfigurations comes from the caller, and the bracketed number counts distinct
            // definitions.
            sb.AppendLine($"World has {numConfigurations} ({instanceCounts.Count}) different models, {instanceCounts.Values.Sum()} instances total:");
            var sortedByCount = instanceCounts.ToList();
            // Sorts in descending order of count. List.Sort is unstable, so ties may come out in
            // any order.
            sortedByCount.Sort((a, b) => b.Value.CompareTo(a.Value));

            foreach (var entry in sortedByCount.Take(20))
            {
                // Right-aligns the count in six characters, giving for example "    12x".
                sb.AppendLine($"{entry.Value,6}x {_exportIdFormatter.Format(entry.Key.Id)} with {ContentToIdString(entry.Key.Content)}");
            }

            return sb.ToString();
        }

        internal static string ContentToIdString(ExportedModelContent content)
        {
            // Geometry content reports the total points and triangles over all its faces, counting
            // each face's index count divided by three. Other content uses its own ToString.
            return content switch
            {
                null => "<empty>",
                ExportedGeometry meshModel => $"Geometry: {meshModel.Faces.Sum(x => x.Points.Length)} points, {meshModel.Faces.Sum(x => x.TriangleIndices.Length / 3)} triangles",
                _ => content.ToString(),
            };
        }
    }
}
