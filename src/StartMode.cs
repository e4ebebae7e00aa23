namespace RenbeTo.PlciDotNet
{
  /// <summary>
  /// Defines how the start the application on the PLC.
  /// </summary>
  public enum StartMode
  {
    /// <summary>
    /// Starts the PLC application after a complete power cycle.
    /// </summary>
    ColdStart = 0x00000001,
    /// <summary>
    /// Starts the PLC application after a SIL-PLC restart, retain-variables are not lost.
    /// </summary>
    WarmStart = 0x00000002,
    /// <summary>
    /// Starts the PLC application from the saved states.
    /// </summary>
    HotStart  = 0x00000003,
  }

}
