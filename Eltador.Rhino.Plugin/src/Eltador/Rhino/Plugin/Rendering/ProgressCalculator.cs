/*
 * Turns counts of finished objects, materials and operations into a percentage of their combined
 * total. One constructor counts a document's live objects that are not instance-definition
 * geometry, plus its render materials; the other takes only an operation count.
 */
using System;
using System.Linq;
using Rhino;

namespace Eltador.Rhino.Plugin.Rendering;

public class ProgressCalculator
{
    private readonly int _objectCount;
    private readonly int _materialCount;
    private readonly int _operationCount;
    private int _currentOperationCount;

    public ProgressCalculator(RhinoDoc doc)
    {
        _operationCount = 0;
        _objectCount = doc.Objects.AllObjectsSince(0).Where(x => !x.IsDeleted && !x.IsInstanceDefinitionGeometry).ToList().Count;
        _materialCount = doc.RenderMaterials.Count;
    }
    
    public ProgressCalculator(int operationCount)
    {
        _operationCount = operationCount;
        _objectCount    = 0;
        _materialCount  = 0;
    }

    public int CalculateProgressAndIncrementOperations()
    {
        // Reports progress before counting the current operation, capped at the total. With 4
        // operations the calls return 0, 25, 50 and 75, then 100 from the fifth call on.
        int total = CalculateTotalProgress(_objectCount + Math.Min(_currentOperationCount, _operationCount));
        _currentOperationCount++;
        return total;
    }

    public int CalculateProgressInObjectsStep(int numFinishedObjects)
    {
        return CalculateTotalProgress(Math.Min(numFinishedObjects, _objectCount));
    }

    public int CalculateProgressInMaterialsStep(int numFinishedMaterials)
    {
        return CalculateTotalProgress(_objectCount + Math.Min(numFinishedMaterials, _materialCount));
    }

    private int CalculateTotalProgress(int numFinished)
    {
        int total = _operationCount + _objectCount + _materialCount;
        // With nothing to count, progress is reported as complete.
        if (total == 0)
            return 100;
        return numFinished * 100 / total;
    }
}
