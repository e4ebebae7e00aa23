/*
 * Wraps a native pointer to one element of the PLC metadata tree and forwards each query to a
 * bridge function that takes that pointer. Numeric and flag getters return the native result
 * directly. The name, type name, array type name and instance path getters instead receive a
 * buffer pointer and a byte length, copy those bytes, and decode them as UTF-8. Parent, child and
 * sibling lookups wrap any non-zero returned pointer in a new MetaElement and return null for a
 * zero pointer, so the tree is walked one call at a time. Disposal only clears the stored pointer
 * and sets a flag; no native function is called.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using RenbeTo.PlciDotNet.Internal;

namespace RenbeTo.PlciDotNet
{
  #region Data types
  /// <summary>
  /// Represents a reference to a MetaElement
  /// </summary>
  public class MetaElement : IDisposable
  {
    /// <summary>
    /// This is the marker ReplaceCppPlaceHolder looks for in instance paths; each occurrence is
    /// four characters long and is removed before its replacement is inserted.
    /// </summary>
    const string PlaceHolderOld = "[%i]";
    /// <summary>
    /// Only the single 0 in this template is swapped for a running number and the braces stay, so
    /// the first marker becomes [{0}] and the second [{1}].
    /// </summary>
    const string PlaceHolderNew = "[{0}]";

    #region Fields

    /// <summary>
    /// Set by Dispose(bool); once it is true, later Dispose calls return at once.
    /// </summary>
    private bool disposed;

    [DllImport(Plci.NativeDllPath)]
    private static extern MetaElementType MetaElementGetDataType(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    private static extern void MetaElementGetInstancePath(IntPtr metaElementPtr, out IntPtr value, out int length);

    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool MetaElementIsString(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool MetaElementIsStruct(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool MetaElementIsArray(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool MetaElementIsResource(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool MetaElementIsElementary(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool MetaElementIsValueType(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool MetaElementIsProgram(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool MetaElementIsTask(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool MetaElementIsOPC(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.U4)]
    private static extern uint MetaElementGetLowerBound(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.U4)]
    private static extern uint MetaElementGetUpperBound(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.U4)]
    private static extern uint MetaElementGetDataSize(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    private static extern void MetaElementGetArrayTypeName(IntPtr metaElementPtr, out IntPtr value, out int length);

    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.I2)]
    private static extern short MetaElementGetBitPosition(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    private static extern void MetaElementGetTypeName(IntPtr metaElementPtr, out IntPtr value, out int length);

    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.U4)]
    private static extern uint MetaElementGetInstancePathDepth(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    [return: MarshalAs(UnmanagedType.U4)]
    private static extern uint MetaElementGetFieldAmount(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    private static extern void MetaElementGetName(IntPtr metaElementPtr, out IntPtr value, out int length);

    [DllImport(Plci.NativeDllPath)]
    private static extern IntPtr MetaElementGetParent(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    private static extern IntPtr MetaElementGetChild(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    private static extern IntPtr MetaElementGetPreviousElement(IntPtr metaElementPtr);

    [DllImport(Plci.NativeDllPath)]
    private static extern IntPtr MetaElementGetNextElement(IntPtr metaElementPtr);

    /// <summary>
    /// pointer of the MetaElement
    /// </summary>
    private IntPtr metaElementPtr = IntPtr.Zero;

    /// <summary>
    /// tempoary pointer for method calls
    /// </summary>
    private IntPtr tmpMetaElementPtr = IntPtr.Zero;

    #endregion

    #region Constructor

    /// <summary>
    /// The pointer is stored without a check, and every getter passes it unchanged to the bridge.
    /// </summary>
    public MetaElement(IntPtr metaElementPtr)
    {
      this.metaElementPtr = metaElementPtr;
    }

    /// <summary>
    /// Runs Dispose(false) only when Dispose() has not already suppressed finalization.
    /// </summary>
    ~MetaElement()
    {
      Dispose(false);
    }
    #endregion

    #region Implementation

    public MetaElementType GetDataType()
    {
      return MetaElementGetDataType(this.metaElementPtr);
    }

    public string GetInstancePath()
    {
      IntPtr tmpValue;
      int length;
      // The bridge returns a buffer pointer and a byte count. That many bytes are copied and
      // decoded as UTF-8, and only this getter then passes the text through ReplaceCppPlaceHolder.
      MetaElementGetInstancePath(this.metaElementPtr, out tmpValue, out length);
      // A length of 0 gives an empty array and so an empty string; a negative length makes the
      // array allocation throw.
      byte[] tmpArray = new byte[length];
      Marshal.Copy(tmpValue, tmpArray, 0, length);
      return ReplaceCppPlaceHolder(Encoding.UTF8.GetString(tmpArray, 0, length));
    }

    public MetaElement GetParent()
    {
      // The result goes through the shared tmpMetaElementPtr field, which afterwards holds the
      // pointer from the last lookup by any of the four navigation methods.
      this.tmpMetaElementPtr = MetaElementGetParent(this.metaElementPtr);
      // A zero pointer means there is no parent. Each non-zero pointer gets a new wrapper, so two
      // calls return two distinct objects around the same pointer.
      if (this.tmpMetaElementPtr != IntPtr.Zero)
        return new MetaElement(this.tmpMetaElementPtr);
      else
        return null;
    }

    public MetaElement GetChild()
    {
      // This uses the same rule as GetParent: null for a zero pointer, otherwise a new wrapper.
      this.tmpMetaElementPtr = MetaElementGetChild(this.metaElementPtr);
      if (this.tmpMetaElementPtr != IntPtr.Zero)
        return new MetaElement(this.tmpMetaElementPtr);
      else
        return null;
    }

    public MetaElement GetPreviousElement()
    {
      // This uses the same null-or-wrap rule as GetParent, here for the preceding sibling.
      this.tmpMetaElementPtr = MetaElementGetPreviousElement(this.metaElementPtr);
      if (this.tmpMetaElementPtr != IntPtr.Zero)
        return new MetaElement(this.tmpMetaElementPtr);
      else
        return null;
    }

    public MetaElement GetNextElement()
    {
      // This uses the same null-or-wrap rule as GetParent, here for the following sibling.
      this.tmpMetaElementPtr = MetaElementGetNextElement(this.metaElementPtr);
      if (this.tmpMetaElementPtr != IntPtr.Zero)
        return new MetaElement(this.tmpMetaElementPtr);
      else
        return null;
    }

    public string GetName()
    {
      IntPtr tmpValue;
      int length;
      // Unlike GetInstancePath, the name is returned as decoded, without any placeholder
      // replacement.
      MetaElementGetName(this.metaElementPtr, out tmpValue, out length);
      byte[] tmpArray = new byte[length];
      Marshal.Copy(tmpValue, tmpArray, 0, length);
      return Encoding.UTF8.GetString(tmpArray, 0, length);
    }

    public UInt32 GetFieldAmount()
    {
      return MetaElementGetFieldAmount(this.metaElementPtr);
    }

    public UInt32 GetInstancePathDepth()
    {
      return MetaElementGetInstancePathDepth(this.metaElementPtr);
    }

    public string GetTypeName()
    {
      IntPtr tmpValue;
      int length;
      // This uses the same pointer-and-length copy as GetName, decoded as UTF-8.
      MetaElementGetTypeName(this.metaElementPtr, out tmpValue, out length);
      byte[] tmpArray = new byte[length];
      Marshal.Copy(tmpValue, tmpArray, 0, length);
      return Encoding.UTF8.GetString(tmpArray, 0, length);
    }

    public Int16 GetBitPosition()
    {
      // I2 on the import marshals this as a two-byte signed value, which matches Int16.
      return MetaElementGetBitPosition(this.metaElementPtr);
    }

    public string GetArrayTypeName()
    {
      IntPtr tmpValue;
      int length;
      // This uses the same pointer-and-length copy; the text comes back as decoded.
      MetaElementGetArrayTypeName(this.metaElementPtr, out tmpValue, out length);
      byte[] tmpArray = new byte[length];
      Marshal.Copy(tmpValue, tmpArray, 0, length);
      return Encoding.UTF8.GetString(tmpArray, 0, length);
    }

    public UInt32 GetDataSize()
    {
      return MetaElementGetDataSize(this.metaElementPtr);
    }

    public UInt32 GetUpperBound()
    {
      return MetaElementGetUpperBound(this.metaElementPtr);
    }

    public UInt32 GetLowerBound()
    {
      return MetaElementGetLowerBound(this.metaElementPtr);
    }

    public bool IsTask()
    {
      return MetaElementIsTask(this.metaElementPtr);
    }

    public bool IsProgram()
    {
      return MetaElementIsProgram(this.metaElementPtr);
    }

    public bool IsElementary()
    {
      return MetaElementIsElementary(this.metaElementPtr);
    }

    public bool IsValueType()
    {
      return MetaElementIsValueType(this.metaElementPtr);
    }

    public bool IsResource()
    {
      return MetaElementIsResource(this.metaElementPtr);
    }

    public bool IsArray()
    {
      return MetaElementIsArray(this.metaElementPtr);
    }

    public bool IsStruct()
    {
      return MetaElementIsStruct(this.metaElementPtr);
    }

    public bool IsString()
    {
      return MetaElementIsString(this.metaElementPtr);
    }

    public bool IsOPC()
    {
      return MetaElementIsOPC(this.metaElementPtr);
    }

    /// <summary>
    /// Method is necessary to affirm implementation of the <see cref="IDisposable"/> interface.
    /// </summary>
    public void Dispose()
    {
      // The pointer is cleared first, and then finalization is suppressed so that Dispose(false)
      // does not run again later.
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

    #region Protected Methods
    /// <summary>
    /// Dispose the MetaElement resources
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
      // Repeat calls return here without change. The disposing flag is not read, because both
      // paths do the same work.
      if (this.disposed)
        return;

      // Only the managed copy of the pointer is cleared; no bridge function is called to release
      // anything.
      this.metaElementPtr = IntPtr.Zero;
      this.disposed = true;
    }
    #endregion

    #region StringHelper
    /// <summary>
    /// Replaces each [%i] marker, from left to right, with [{n}], where n counts up from 0.
    /// </summary>
    private static string ReplaceCppPlaceHolder(string inputString)
    {
      // Null or empty input, or input without any marker, is returned unchanged.
      if (!string.IsNullOrEmpty(inputString) && inputString.Contains(PlaceHolderOld))
      {
        int number = 0;
        int index = 0;
        do
        {
          // The search resumes at the position of the last insertion; the inserted text holds no
          // marker, so it is never matched again.
          index = inputString.IndexOf(PlaceHolderOld, index, StringComparison.Ordinal);
          if (index < 0)
            break;

          // For a[%i].b[%i], the marker at index 1 is removed and [{0}] inserted, giving
          // a[{0}].b[%i]. The next search from index 1 finds index 8, which yields a[{0}].b[{1}].
          inputString = inputString.Remove(index, PlaceHolderOld.Length);
          // The invariant culture keeps the digits culture-neutral. Only the template's one 0 is
          // replaced, so a count such as 10 is inserted whole.
          string replaceString = PlaceHolderNew.Replace("0", number.ToString(CultureInfo.InvariantCulture));
          inputString = inputString.Insert(index, replaceString);
          number++;
        } while (index < inputString.Length);
      }
      return inputString;
    }
    #endregion

  }
  #endregion

}
