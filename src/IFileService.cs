using System;
namespace RenbeTo.PlciDotNet
{
  /// <summary>
  /// Files are addressed by the int handle returned from OpenRead or OpenWrite, and Read, Write and
  /// Close all take that handle. Data moves in packets no larger than GetTransferPaketSize, so
  /// larger files need several calls. Read reports success through its bool result, while Write and
  /// Close return nothing.
  /// </summary>
  public interface IFileService : IDisposable
  {
    /// <summary>
    /// Opens a file in the PLC filesystem for reading.
    /// </summary>
    /// <param name="fileName">Name of the file to read.</param>
    /// <returns>Filehanlde is used for the following file operations.</returns>
    int OpenRead(string fileName);

    /// <summary>
    /// Opens a file in the PLC filesystem for writing.
    /// </summary>
    /// <param name="fileName">Name of the file to write.</param>
    /// <returns>Filehanlde is used for following file operations.</returns>
    int OpenWrite(string fileName);

    /// <summary>
    /// Reads data from a file, which was previously opened for reading with OpenRead.
    /// </summary>
    /// <param name="fileHandle">Handle of the file to read.</param>
    /// <param name="data">Data from the file.</param>
    /// <param name="lengthToRead">Byte count of the data.</param>
    /// <returns>True if successful</returns>
    bool Read(int fileHandle, out byte[] data, int lengthToRead);

    /// <summary>
    /// Writes data to a file, which was previously opened for writing with OpenWrite.
    /// </summary>
    /// <param name="fileHandle">Handle of the file to read.</param>
    /// <param name="data">Data to write to the file.</param>
    void Write(int fileHandle, byte[] data);

    /// <summary>
    /// Closes a file, which was previously opened with OpenRead or OpenWrite.
    /// </summary>
    /// <param name="fileHandle">Handle of the file to close.</param>
    void Close(int fileHandle);

    /// <summary>
    /// Removes a file from the file system.
    /// </summary>
    /// <param name="fileName">Name of the file to remove.</param>
    void RemoveFile(string fileName);

    /// <summary>
    /// Returns the max size of a data packet for file operations.
    /// </summary>
    /// <returns>Max size of a data packet.</returns>
    uint GetTransferPaketSize();
  }
}
