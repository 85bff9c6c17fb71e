/*
 * Base for Rhino commands that run a single tool: RunCommand calls the tool's Execute and reports
 * success, while a ToolException becomes a shown message and a failure result.
 */
namespace ClippingPlanes
{
  using Rhino;
  using Rhino.Commands;
    
  public abstract class ToolCommand<TTool> : Command where TTool : ITool 
  {
    readonly TTool tool;
    readonly ExportContext messageSink;
    
    
    protected ToolCommand(TTool tool, ExportContext messageSink)
    {
      this.tool = tool;
      this.messageSink = messageSink;
    }
    
    
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      try
      {
        TTool currentTool = tool;
        currentTool.Execute();
        return Result.Success;
      }
      catch (ToolException)
      {
        // Exceptions other than ToolException propagate to the caller.
        messageSink.ShowMessage(Strings.Get(56), Strings.Get(95));
        return Result.Failure;
      }
    }
  }
}
