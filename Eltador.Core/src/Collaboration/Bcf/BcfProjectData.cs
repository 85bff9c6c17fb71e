/*
 * Holds the project extension and topic data of one BCF archive; the topic list given to the
 * constructor is stored by reference, not copied.
 */
using System.Collections.Generic;
using Eltador.Collaboration.Bcf.Dto;

namespace Eltador.Collaboration.Bcf
{
    public class BcfProjectData
    {
        public ProjectExtension ProjectExtension { get; }
        public ICollection<BcfTopicData> Topics { get; }

        public BcfProjectData(ProjectExtension projectExtension, List<BcfTopicData> topics)
        {
            ProjectExtension = projectExtension;
            Topics = topics;
        }
    }
}
