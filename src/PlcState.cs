/*
 * Lists the states a PLC can report, from power-on and loading through running and halt to stop
 * and resetting, valued 0 to 8.
 */
namespace RenbeTo.PlciDotNet
{
  public enum PlcState
  {
    PlcOn                    ,
    PlcLoading               ,
    PlcStarting              ,
    PlcRunning               ,
    PlcHaltRequested         ,
    PlcHalt                  ,
    PlcStopping              ,
    PlcStop                  ,
    PlcResetting             ,
  }
}
