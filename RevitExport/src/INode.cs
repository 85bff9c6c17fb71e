/*
 * Base node contract: a name, a depth, children looked up by index or by name, and a description.
 */
#region Namespaces
using System.Collections.Generic;
using RevitExport;
#endregion

namespace RevitExport
{
    public interface INode
    {
        string Name { get; }
        int Depth { get; }
        IList<INode> GetChildren();
        INode GetChildAt(int index);
        INode GetChildByName(string name);
        string Describe();
    }
}
