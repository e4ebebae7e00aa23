namespace RenbeTo.PlciDotNet
{
  /// <summary>
  /// Defines the encoding of a string value that is handed to or from the PLC.
  /// </summary>
  public enum EncodingType
  {
    /// <summary>
    /// The string crosses as UTF-8 bytes with an explicit length.
    /// </summary>
    Utf8  = 0x00000000,
    /// <summary>
    /// The string crosses as null-terminated UTF-16 text.
    /// </summary>
    Utf16 = 0x00000001,
  }

}
