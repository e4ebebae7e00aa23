/*
 * Declares the native entry points that build and read typed native arrays, with one region per
 * element type. Each region follows the same pattern: a create call returns an IntPtr handle, and
 * the size, push-back, get-element and dispose calls of that region take this handle as objPtr.
 * Values are added one at a time by reference and read back by a UInt32 position. Most getters
 * return the element directly. The 64-bit, float and double getters write it into a ref argument,
 * and the string and object regions pass elements only as raw pointers.
 */
using System;
using System.Runtime.InteropServices;


namespace RenbeTo.PlciDotNet.Internal
{
  /*!@ingroup cppWrapper
   *@{
   */
  /// <summary>
  /// C# interface for the CArray wrapper using the dynamic link library PlciBridge.dll
  /// </summary>
  internal static class CArrayImport
  {
    #region Bool
    /// <summary>
    /// Returns the native array handle that the Boolean size, push-back, get and dispose calls
    /// below take as objPtr.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    public static extern IntPtr CArrayCreateInstanceBoolean();

    [DllImport(Plci.NativeDllPath)]
    public static extern void CArrayDisposeInstanceBoolean(IntPtr objPtr);

    /// <summary>
    /// The count comes back as UInt32, the same type the getter takes for its position argument.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    public static extern UInt32 CArrayGetSizeBoolean(IntPtr objPtr);

    /// <summary>
    /// The value goes by reference, so the native side receives a pointer to the caller's variable
    /// rather than a copy of it.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    public static extern bool CArrayPushBackBoolean(IntPtr objPtr, ref bool value);

    /// <summary>
    /// MarshalAs I1 reads the returned flag as a single byte; without it a bool return value would
    /// be marshalled as a four-byte value.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool CArrayGetElementBoolean(IntPtr objPtr, UInt32 position);
    #endregion

    #region Char
    /// <summary>
    /// The Char region differs from the others only in its explicit EntryPoint and CharSet settings
    /// on push-back and get.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    public static extern IntPtr CArrayCreateInstanceChar();

    [DllImport(Plci.NativeDllPath)]
    public static extern void CArrayDisposeInstanceChar(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern UInt32 CArrayGetSizeChar(IntPtr objPtr);

    /// <summary>
    /// EntryPoint repeats the method name, and CharSet.Auto lets the runtime choose the character
    /// width used to marshal the char on the current platform.
    /// </summary>
    [DllImport(Plci.NativeDllPath, EntryPoint = "CArrayPushBackChar", CharSet = CharSet.Auto)]
    public static extern bool CArrayPushBackChar(IntPtr objPtr, ref char value);

    /// <summary>
    /// This uses the same CharSet setting as the push-back above, so a char is marshalled with the
    /// same width on the way in and on the way out.
    /// </summary>
    [DllImport(Plci.NativeDllPath, EntryPoint = "CArrayGetElementChar", CharSet = CharSet.Auto)]
    public static extern char CArrayGetElementChar(IntPtr objPtr, UInt32 position);
    #endregion

    #region Byte
    /// <summary>
    /// The Byte and SByte regions follow the Boolean pattern, and each getter fixes its return
    /// value to one byte.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    public static extern IntPtr CArrayCreateInstanceByte();

    [DllImport(Plci.NativeDllPath)]
    public static extern void CArrayDisposeInstanceByte(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern UInt32 CArrayGetSizeByte(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern bool CArrayPushBackByte(IntPtr objPtr, ref byte value);

    /// <summary>
    /// U1 marshals the result as an unsigned byte, so values from 0 to 255 come back unchanged.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern byte CArrayGetElementByte(IntPtr objPtr, UInt32 position);
    #endregion

    #region SByte
    [DllImport(Plci.NativeDllPath)]
    public static extern IntPtr CArrayCreateInstanceSByte();

    [DllImport(Plci.NativeDllPath)]
    public static extern void CArrayDisposeInstanceSByte(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern UInt32 CArrayGetSizeSByte(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern bool CArrayPushBackSByte(IntPtr objPtr, ref sbyte value);

    /// <summary>
    /// I1 marshals the result as a signed byte, so values from -128 to 127 keep their sign.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern sbyte CArrayGetElementSByte(IntPtr objPtr, UInt32 position);
    #endregion

    #region Int16
    /// <summary>
    /// The 16-bit and 32-bit regions match the byte regions, and each getter's MarshalAs gives the
    /// exact native width and sign.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    public static extern IntPtr CArrayCreateInstanceInt16();

    [DllImport(Plci.NativeDllPath)]
    public static extern void CArrayDisposeInstanceInt16(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern UInt32 CArrayGetSizeInt16(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern bool CArrayPushBackInt16(IntPtr objPtr, ref Int16 value);

    /// <summary>
    /// I2 is a signed two-byte return value that matches Int16.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.I2)]
    public static extern Int16 CArrayGetElementInt16(IntPtr objPtr, UInt32 position);
    #endregion

    #region UInt16
    [DllImport(Plci.NativeDllPath)]
    public static extern IntPtr CArrayCreateInstanceUInt16();

    [DllImport(Plci.NativeDllPath)]
    public static extern void CArrayDisposeInstanceUInt16(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern UInt32 CArrayGetSizeUInt16(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern bool CArrayPushBackUInt16(IntPtr objPtr, ref UInt16 value);

    /// <summary>
    /// U2 is an unsigned two-byte return value that matches UInt16.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.U2)]
    public static extern UInt16 CArrayGetElementUInt16(IntPtr objPtr, UInt32 position);
    #endregion

    #region Int32
    [DllImport(Plci.NativeDllPath)]
    public static extern IntPtr CArrayCreateInstanceInt32();

    [DllImport(Plci.NativeDllPath)]
    public static extern void CArrayDisposeInstanceInt32(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern UInt32 CArrayGetSizeInt32(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern bool CArrayPushBackInt32(IntPtr objPtr, ref Int32 value);

    /// <summary>
    /// I4 and U4 in the two 32-bit regions are four-byte returns with and without sign.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern Int32 CArrayGetElementInt32(IntPtr objPtr, UInt32 position);
    #endregion

    #region UInt32
    [DllImport(Plci.NativeDllPath)]
    public static extern IntPtr CArrayCreateInstanceUInt32();

    [DllImport(Plci.NativeDllPath)]
    public static extern void CArrayDisposeInstanceUInt32(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern UInt32 CArrayGetSizeUInt32(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern bool CArrayPushBackUInt32(IntPtr objPtr, ref UInt32 value);

    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.U4)]
    public static extern UInt32 CArrayGetElementUInt32(IntPtr objPtr, UInt32 position);
    #endregion

    #region Int64
    /// <summary>
    /// From here on, the getters return void and deliver the element through a ref parameter
    /// instead.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    public static extern IntPtr CArrayCreateInstanceInt64();

    [DllImport(Plci.NativeDllPath)]
    public static extern void CArrayDisposeInstanceInt64(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern UInt32 CArrayGetSizeInt64(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern bool CArrayPushBackInt64(IntPtr objPtr, ref Int64 value);

    /// <summary>
    /// The element is not returned but written into the ref argument, so the caller passes a local
    /// Int64 and reads it after the call.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    public static extern void CArrayGetElementInt64(IntPtr objPtr, UInt32 position, ref Int64 value);
    #endregion

    #region UInt64
    [DllImport(Plci.NativeDllPath)]
    public static extern IntPtr CArrayCreateInstanceUInt64();

    [DllImport(Plci.NativeDllPath)]
    public static extern void CArrayDisposeInstanceUInt64(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern UInt32 CArrayGetSizeUInt64(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern bool CArrayPushBackUInt64(IntPtr objPtr, ref UInt64 value);

    /// <summary>
    /// This reads the element the same way as the Int64 getter; because the variable is UInt64,
    /// values above Int64.MaxValue need no conversion.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    public static extern void CArrayGetElementUInt64(IntPtr objPtr, UInt32 position, ref UInt64 value);
    #endregion

    #region Float
    [DllImport(Plci.NativeDllPath)]
    public static extern IntPtr CArrayCreateInstanceFloat();

    [DllImport(Plci.NativeDllPath)]
    public static extern void CArrayDisposeInstanceFloat(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern UInt32 CArrayGetSizeFloat(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern bool CArrayPushBackFloat(IntPtr objPtr, ref float value);

    /// <summary>
    /// The float element also arrives through the ref argument rather than as a return value.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    public static extern void CArrayGetElementFloat(IntPtr objPtr, UInt32 position, ref float value);
    #endregion

    #region Double
    [DllImport(Plci.NativeDllPath)]
    public static extern IntPtr CArrayCreateInstanceDouble();

    [DllImport(Plci.NativeDllPath)]
    public static extern void CArrayDisposeInstanceDouble(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern UInt32 CArrayGetSizeDouble(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern bool CArrayPushBackDouble(IntPtr objPtr, ref double value);

    /// <summary>
    /// The double element arrives the same way, through the ref argument.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    public static extern void CArrayGetElementDouble(IntPtr objPtr, UInt32 position, ref double value);
    #endregion

    #region CString
    /// <summary>
    /// In the CString region, elements enter and leave only as raw pointers, so the caller marshals
    /// strings to and from native memory itself.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    public static extern IntPtr CArrayCreateInstanceCString();

    [DllImport(Plci.NativeDllPath)]
    public static extern void CArrayDisposeInstanceCString(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern UInt32 CArrayGetSizeCString(IntPtr objPtr);

    /// <summary>
    /// The string is handed over as an IntPtr, so the caller must have placed it in native memory
    /// and keep it valid for the call.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    public static extern bool CArrayPushBackCString(IntPtr objPtr, IntPtr value);

    /// <summary>
    /// value is passed in as a pointer rather than returned, so any element data the native side
    /// produces has to go through the memory it points to.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    public static extern bool CArrayGetElementCString(IntPtr objPtr, UInt32 position, IntPtr value);
    #endregion

    #region CObject
    /// <summary>
    /// The CObject region mirrors the CString region, with objects also passed only as IntPtr
    /// values.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    public static extern IntPtr CArrayCreateInstanceCObject();

    [DllImport(Plci.NativeDllPath)]
    public static extern void CArrayDisposeInstanceCObject(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern UInt32 CArrayGetSizeCObject(IntPtr objPtr);

    [DllImport(Plci.NativeDllPath)]
    public static extern bool CArrayPushBackCObject(IntPtr objPtr, IntPtr value);

    /// <summary>
    /// As with strings, the caller supplies the pointer that the element is read into.
    /// </summary>
    [DllImport(Plci.NativeDllPath)]
    public static extern bool CArrayGetElementCObject(IntPtr objPtr, UInt32 position, IntPtr value);
    #endregion
  };
  /*!@}*/
}
