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

  /// <summary>
  /// Error raised by the library, or reported by the native bridge with its error source, Code and
  /// AddCode.
  /// </summary>
  public class PlciException : System.Exception
  {
    /// <summary>
    /// Creates the exception with the given message.
    /// </summary>
    /// <param name="message">Text of the error.</param>
    public PlciException(string message)
      : base(message)
    {
    }

    /// <summary>
    /// Throws the exception for an error state read from the native bridge. The message names
    /// the error source, Code and AddCode.
    /// </summary>
    /// <param name="errorData">Error state of the native bridge.</param>
    internal static void ThrowSpecializedError(PlciExceptionData errorData)
    {
      throw new PlciException(
        string.Format(
          "{0}: Code {1}, AddCode {2}",
          (ErrorSource)errorData.ExceptionClassType,
          errorData.Code,
          errorData.AddCode));
    }
  }

  /// <summary>
  /// Error after which the caller can go on, such as a rejected null argument.
  /// </summary>
  public class RecoverablePlciException : PlciException
  {
    /// <summary>
    /// Creates the exception with the given message.
    /// </summary>
    /// <param name="message">Text of the error.</param>
    public RecoverablePlciException(string message)
      : base(message)
    {
    }
  }
}
