namespace RenbeTo.PlciDotNet
{
  /// <summary>
  /// Defines the data type of a meta element or of a value held by a CObject. The names are those
  /// of the matching .NET types; the native bridge uses the same numbers.
  /// </summary>
  public enum MetaElementType
  {
    /// <summary>
    /// BOOL, a bool.
    /// </summary>
    Boolean = 0x00000001,
    /// <summary>
    /// CHAR, a one-byte char.
    /// </summary>
    Char    = 0x00000002,
    /// <summary>
    /// SINT, a sbyte.
    /// </summary>
    SByte   = 0x00000003,
    /// <summary>
    /// USINT or BYTE, a byte.
    /// </summary>
    Byte    = 0x00000004,
    /// <summary>
    /// INT, a short.
    /// </summary>
    Int16   = 0x00000005,
    /// <summary>
    /// UINT or WORD, an ushort.
    /// </summary>
    UInt16  = 0x00000006,
    /// <summary>
    /// DINT, an int.
    /// </summary>
    Int32   = 0x00000007,
    /// <summary>
    /// UDINT or DWORD, an uint.
    /// </summary>
    UInt32  = 0x00000008,
    /// <summary>
    /// LINT, a long.
    /// </summary>
    Int64   = 0x00000009,
    /// <summary>
    /// ULINT or LWORD, an ulong.
    /// </summary>
    UInt64  = 0x0000000A,
    /// <summary>
    /// REAL, a float.
    /// </summary>
    Single  = 0x0000000B,
    /// <summary>
    /// LREAL, a double.
    /// </summary>
    Double  = 0x0000000C,
    /// <summary>
    /// STRING, a string.
    /// </summary>
    String  = 0x0000000D,
    /// <summary>
    /// A structure of fields.
    /// </summary>
    Struct  = 0x0000000E,
    /// <summary>
    /// An array of elements.
    /// </summary>
    Array   = 0x0000000F,
  }

}
