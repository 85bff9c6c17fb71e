/*
 * Turns a triangle list into a generic-model DirectShape in the given document;
 * CreateInnerGeometry uses it to fill the inner asset family. All triangles go into one face set
 * of a TessellatedShapeBuilder that may produce any geometry and falls back to a mesh. Build
 * issues that make the data unusable are logged as warnings.
 */
using Autodesk.Revit.DB;


using System.Collections.Generic;
using System.Windows;

namespace Eltador.Revit.Plugin.Assets
{
    public class FaceProvider
    {
        private readonly ILogger _logger;

        public FaceProvider(ILogger logger)
        {
            _logger = logger;
        }

        public void AddFaces(Document doc, XYZ[] points, int[] triangleIndices, string label)
        {
            var tsBuilder = new TessellatedShapeBuilder();
            tsBuilder.OpenConnectedFaceSet(false);

            // Each group of three indices forms one triangle; if the length is not divisible by
            // three, the last pass reads past the array and throws.
            for (int i = 0; i < triangleIndices.Length; i += 3)
            {
                XYZ vertex1 = points[triangleIndices[i]];
                XYZ vertex2 = points[triangleIndices[i + 1]];
                XYZ vertex3 = points[triangleIndices[i + 2]];

                // A triangle that AddFace rejects is skipped without notice, and the shape is
                // built from the remaining faces.
                try
                {
                    tsBuilder.AddFace(new TessellatedFace(new List<XYZ>(3) { vertex1, vertex2, vertex3 }, ElementId.InvalidElementId));
                }
                catch
                {
                }
            }

            tsBuilder.CloseConnectedFaceSet();
            tsBuilder.Target = TessellatedShapeBuilderTarget.AnyGeometry;
            tsBuilder.Fallback = TessellatedShapeBuilderFallback.Mesh;
            tsBuilder.Build();
            var result = tsBuilder.GetBuildResult();
            LogIssues(result);
            var solidsMeshes = result.GetGeometricalObjects();
            // DirectShape.CreateElement needs an open transaction on the document, which
            // CreateInnerGeometry provides.
            var ds = DirectShape.CreateElement(doc, new ElementId(BuiltInCategory.OST_GenericModel));
            ds.SetShape(solidsMeshes);
            // The label becomes the DirectShape's name.
            ds.Name = label;
        }


        /// <summary>
        /// Logs a warning for each build issue that makes the geometry data unusable.
        /// </summary>
        private void LogIssues(TessellatedShapeBuilderResult result)
        {
            for (int faceSet = 0, numberOfFaceSets = result.GetNumberOfFaceSets(); faceSet < numberOfFaceSets; ++faceSet)
            {
                foreach (TessellatedBuildIssue issue in result.GetIssuesForFaceSet(faceSet))
                {
                    if (issue.IsValidIssue() && issue.MakesDataUnusable())
                    {
                        string text = issue.GetIssueDescription();
                        if (!string.IsNullOrEmpty(text))
                        {
                            _logger.LogWarning("Geometric issue: " + text);
                        }
                    }
                }
            }
        }
    }
}
