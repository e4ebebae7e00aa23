/*
 * Gives each standard device attribute its numeric code, in a low group, a group from 0x4000 and
 * the single code 0x4E19. The highest code, 0x4E19 (19993), still fits in a short, the type
 * GetAttributes and SetAttributes take for attribute codes.
 */
namespace RenbeTo.PlciDotNet
{
  /// <summary>
  /// Defines the codes of the standard device attributes.
  /// </summary>
  public enum StandardDeviceAttribute
  {
    Manufacturer                            = 0x0000,
    ProductName                             = 0x0001,
    HardwareVersion                         = 0x0003,
    FirmwareVersion                         = 0x0004,
    EClrMaxApplicationDataSize              = 0x0005,
    EClrMaxApplicationRetainDataSize        = 0x0006,
    EClrMaxApplicationProgramSize           = 0x0007,
    EClrRuntimeVersion                      = 0x000b,
    EClrThreadingPriorityLevel              = 0x000f,      


    /// <summary>
    /// Codes from 0x4000 upward form a second group, with gaps between some of the values.
    /// </summary>
    EClrFreeApplicationDataSize             = 0x4000,     
    EClrFreeApplicationProgramSize          = 0x4001,
    SourceOnPlc                             = 0x4003,
    EClrFreeRetainDataSize                  = 0x4005,
    Identity                                = 0x4006,
    ImageOnPlc                              = 0x4008,
    EClrMetaCrc                             = 0x400b,
    EClrImageTime                           = 0x400d,
    EClrBootProjName                        = 0x400e,


    PlcState                                = 0x4E19,
  }
}
