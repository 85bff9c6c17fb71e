/*
 * Collects the faces and nested component instances gathered for one component, then copies them
 * into a ComponentDefinition. It can create a new definition or fill one the caller passes in.
 */
using System.Collections.Generic;

namespace App
{
    internal class ExportBuilder
    {
        private readonly List<ExportFace> faces = new List<ExportFace>();
        private readonly List<ComponentInstance> subInstances = new List<ComponentInstance>();

        public bool HasContent
        {
            // Both lists must be empty for this to be false, for example a component whose
            // geometry produced no faces and no children.
            get { return subInstances.Count > 0 || faces.Count > 0; }
        }

        public void AddSubInstance(ComponentInstance instance)
        {
            subInstances.Add(instance);
        }

        public void AddFace(ExportFace face)
        {
            faces.Add(face);
        }

        public ComponentDefinition CreateInstance()
        {
            var result = new ComponentDefinition();
            Populate(result);
            return result;
        }

        public void Populate(ComponentDefinition result)
        {
            // ToArray takes snapshots, so faces added after Populate don't reach the definition.
            // Calling Populate again replaces both arrays with fresh copies.
            result.Content = new FaceSetContent {Faces = faces.ToArray()};
            result.SubInstances = subInstances.ToArray();
        }
    }
}
