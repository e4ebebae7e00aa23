using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using RenbeTo.PlciDotNet.Internal;

namespace RenbeTo.PlciDotNet.Exception
{
  /// <summary>
  /// Sequential layout of three 4-byte ints, 12 bytes in all. The field order must match the native
  /// struct.
  /// </summary>
  internal struct PlciExceptionData
  {
    [MarshalAs(UnmanagedType.I4)]
    public int ExceptionClassType;
    [MarshalAs(UnmanagedType.I4)]
    public int Code;
    [MarshalAs(UnmanagedType.I4)]
    public int AddCode;
  }
  enum ErrorSource
  {
    PlciError             ,
    StdComError           ,
    FileError             ,
    }
}
