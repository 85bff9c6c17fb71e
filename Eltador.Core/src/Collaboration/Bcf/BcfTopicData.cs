/*
 * Holds one topic's markup, its viewpoint and its snapshot bytes, which may be null, as
 * BcfSerializer writes and reads them.
 */
using Eltador.Collaboration.Bcf.Dto;

namespace Eltador.Collaboration.Bcf
{
    public class BcfTopicData
    {
        public Markup Markup { get; }
        public VisualizationInfo VisualizationInfo { get; }
        public byte[] Snapshot { get; }

        public BcfTopicData(Markup markup, VisualizationInfo visualizationInfo, byte[] snapshot)
        {
            Markup = markup;
            VisualizationInfo = visualizationInfo;
            Snapshot = snapshot;
        }
    }
}
