using System;

namespace MaterialConversion
{
  /// <summary>
  /// Holds the handle of the host process's main window.
  /// </summary>
  public class ProcessWindowInfo
  {
    /// <summary>
    /// Zero until a handle is set.
    /// </summary>
    private IntPtr ProcessMainWindowHandle_;

    /// <summary>
    /// Gets or sets the main window handle.
    /// </summary>
    public IntPtr ProcessMainWindowHandle
    {
      get { return this.ProcessMainWindowHandle_; }
      set { this.ProcessMainWindowHandle_ = value; }
    }
  }
}
