/*
 * Turns a material key into a readable label. When the key carries an element id that matches a
 * definition in the host application, the label names that definition; otherwise it falls back to
 * the key's own text.
 */
using System.Linq;
using Eltador.Sketchup.SketchupApi.Interfaces.DocumentElements.MaterialElements;

namespace LightEditing
{
    public class DefinitionNameProvider : NameFormatterBase
    {
        private readonly ToolHost Internal;
        public DefinitionNameProvider(ToolHost sketchupInternal)
        {
            Internal = sketchupInternal;
        }
        public string GetObjectName(MaterialKey material)
        {
            object materialId = material.Id;
            if (!(materialId is ElementId))
                return material.ToString();
            
            var targetId = (ElementId)materialId;
            // Deleted definitions are skipped. No match gives the ToString fallback, while two
            // live definitions with the same id make SingleOrDefault throw.
            var materialDefinition = Internal.Application.Definitions().SingleOrDefault(candidate => !((SketchupEntity)candidate).IsDeleted && ElementId.AreEqual(((SketchupEntity)candidate).Id, targetId));
            return materialDefinition != null
                ? string.Format("Definition: '{0}' => '{1}'", targetId, materialDefinition.Name)
                : material.ToString();
        }
    }
}
