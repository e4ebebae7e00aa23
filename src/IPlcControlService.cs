using System;
using RenbeTo.PlciDotNet.Internal;
namespace RenbeTo.PlciDotNet
{
  /// <summary>
  /// Controls the application running on the PLC. ActivateBootProject and DeleteBootProject act on
  /// the stored boot application rather than on execution.
  /// </summary>
  public interface IPlcControlService : IDisposable
  {
    /// <summary>
    /// Stops the execution of the application on the PLC.
    /// </summary>
    void StopPlc();

    /// <summary>
    /// Starts the execution of the application on the PLC.
    /// </summary>
    /// <param name="mode">Defines how to start the application.</param>
    void StartPlc(StartMode mode);

    /// <summary>
    /// Performs a reset with following restart of the application with defined start mode.
    /// </summary>
    void Reset();

    /// <summary>
    /// Swaps the working and boot application.
    /// </summary>
    void ActivateBootProject();

    /// <summary>
    /// Removes the boot application.
    /// </summary>
    void DeleteBootProject();

  }
}
