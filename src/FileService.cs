namespace RenbeTo.PlciDotNet
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    using RenbeTo.PlciDotNet.Internal;

    /// <summary>
    /// Diese Klasse repräsentiert den FileService des PLCs
    /// auf dieser Klasse werden alle Methoden angeboten die für Dateiübertragungen 
    /// zum PLC notwendig sind. Dabei spielt es ob die Datei zur lokalen PC Anwendung 
    /// übertragen werden soll, oder vom PC auf das PLC. Der FileService übernimmt 
    /// die Verwaltung dieser Dateiübertragungen.
    /// </summary>
    public class FileService : IService, IFileService
    {
        #region NativeMethods

        /// <summary>
        /// Erzeugt einen neuen FileService zum PLC
        /// wird die übergebene Objektnummer nicht am PLC gefunden
        /// ist der Rückgabewert false
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">CPlcFileService er Dateiservice welcher für die Datenübertragung verwendet werden soll</param>
        /// <returns>Gibt true zurück wenn eine gültige Instanz von CFileService erzeugt wurde</returns>
        [DllImport(Plci.NativeDllPath, EntryPoint = "FileServiceGetService")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool FileServiceGetService(
            IntPtr plcHandle,
            out IntPtr serviceHandle);
        
        /// <summary>
        /// Löscht den angegebenen FileService vom PLC
        /// </summary>
        /// <param name="serviceHandle">CPlcFileService FileService welcher gelöscht werden soll</param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "FileServiceDelete")]
        private static extern void FileServiceDelete(IntPtr serviceHandle);

        /// <summary>
        /// Öffnet eine Datei im Lesemodus
        /// Es kann nur ein einträgiger Pfad angegeben werden kein doppeltes Backslash notwendig!
        /// Beispiel: root\d1.txt
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">CPlcFileService der Dateiservice welcher für die Datenübertragung verwendet werden soll</param>
        /// <param name="fileName">Dateiname welcher geöffne werden soll</param>
        /// <returns>Gibt einen FileHandle zurück welcher für die Datenübertragung verwendet wird</returns>
        [DllImport(Plci.NativeDllPath, EntryPoint = "FileServiceOpenRead")]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern int FileServiceOpenRead(
            IntPtr plcHandle,
            IntPtr serviceHandle,
            byte[] fileName);

        /// <summary>
        /// Öffnet eine Datei im Schreibmodus
        /// Es kann nur ein einträgiger Pfad angegeben werden kein doppeltes Backslash notwendig!
        /// Beispiel: root\d1.txt
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">CPlcFileService der Dateiservice welcher für die Datenübertragung verwendet werden soll</param>
        /// <param name="fileName">Dateiname welcher geöffne werden soll</param>
        /// <returns>Gibt einen FileHandle zurück welcher für die Datenübertragung verwendet wird</returns>
        [DllImport(Plci.NativeDllPath, EntryPoint = "FileServiceOpenWrite")]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern int FileServiceOpenWrite(
            IntPtr plcHandle,
            IntPtr serviceHandle,
            byte[] fileName);

        /// <summary>
        /// Liest Daten aus der geöffneten Datei aus
        /// True wird zurück gegeben wenn alle Daten ausgelesen worden sind
        /// False wenn die Datei noch nicht komplett ausgelesen wurde oder nach der übergebenen Länge noch weitere Daten vorhanden sind
        /// LengthToRead=0 wird die Datei stückweise ausgelesn solange bis die Datei komplett ausgelesen wurde (Kopiert wird ca. 1 MB)
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">CPlcFileService Dateiservice welcher für die Datenübertragung verwendet werden soll</param>
        /// <param name="fileHandle">FileHandle welcher bei OpenRead zurückgegeben wurde.</param>
        /// <param name="data">Zeiger auf den CArrayTemplate in dem die Daten ausgelesen werden sollen (Der CArrayTemplate darf bezüglich des übergebenen Zeigers nicht delete aufgerufen werden!)</param>
        /// <param name="lengthToRead">LengthToRead gibt die Anzahl der Zeichen an die aus der Datei gelesen werden sollen (Ausgelesen wird von der aktuellen Cursorposition aus)</param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "FileServiceRead")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool FileServiceRead(
            IntPtr plcHandle,
            IntPtr serviceHandle,
            int fileHandle,
            ref IntPtr data,
            int lengthToRead);

        /// <summary>
        /// Schreibt Daten in eine geöffnet Datei anhand des FileHandles
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">CPlcFileService Dateiservice welcher für die Datenübertragung verwendet werden soll</param>
        /// <param name="fileHandle">FileHandle welcher bei OpenWrite zurück gegeben wurde!</param>
        /// <param name="data">Zeichenarrar unsigned char</param>
        /// <param name="length">Länge des Zeichenarrays (Man kann an dieser Stelle die Länge angeben welche in die Datei geschrieben werden soll. Eine Länge größer als 0 muss angegeben werden wenn man teilstückweise die Datei in das Plc schreiben will.)</param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "FileServiceWrite")]
        private static extern void FileServiceWrite(
            IntPtr plcHandle,
            IntPtr serviceHandle,
            int fileHandle,
            byte[] data,
            int length);

        /// <summary>
        /// Schließt eine vorher geöffnete Datei
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">CPlcFileService Dateiservice welcher für die Datenübertragung verwendet werden soll</param>
        /// <param name="fileHandle">fileHandle welcher bei OpenRead/OpenWrite benutzt wurde.</param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "FileServiceClose")]
        private static extern void FileServiceClose(
            IntPtr plcHandle,
            IntPtr serviceHandle,
            int fileHandle);

        /// <summary>
        /// Löscht eine Datei endgültig vom PLC (muss eigentlich mit Close geschlossen werden)
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">CPlcFileService Dateiservice welcher für die Datenübertragung verwendet werden soll</param>
        /// <param name="fileName">Dateiname welcher gelöscht werden soll</param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "FileServiceRemoveFile")]
        private static extern void FileServiceRemoveFile(
            IntPtr plcHandle,
            IntPtr serviceHandle,
            byte[] fileName);

        /// <summary>
        /// Gibt die Datenpacketgröße der Kommunikationsressource an
        /// (wird meist verwendet wenn bspw. eine Datei an einem Stück in das PLC geschrieben werden soll)
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">CPlcFileService Dateiservice welcher für die Datenübertragung verwendet werden soll</param>
        /// <returns>Zeigt die Paketgröße des Transportmediums an.(UDP -> maximale UDP Packetgröße; Serieller Port-> Baudrate...)</returns>
        [DllImport(Plci.NativeDllPath, EntryPoint = "FileServiceGetTransferPaketSize")]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern uint FileServiceGetTransferPaketSize(
            IntPtr plcHandle,
            IntPtr serviceHandle);

        #endregion

        #region Member Variables

        /// <summary>
        /// Zeiger auf den FileService
        /// </summary>
        private IntPtr plcFileServicePtr = IntPtr.Zero;

        /// <summary>
        /// Verbindungsobjekt
        /// </summary>
        private Plci plcConnection;

        /// <summary>
        /// Wurde das Dispose bereits aufgerufen
        /// </summary>
        private bool disposed;

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Konstruktor der FileService Klasse nur über InitService zu Verwenden
        /// (Wird implizit über Plc.GetService aufgerufen)
        /// </summary>
        public FileService()
        {
            // Every public method starts with CheckPlciNotNull, so until InitService stores a
            // connection, each call fails there before any native work.
            this.plcConnection = null;
        }

        /// <summary>
        /// Destruktor der FileService Klasse
        /// </summary>
        ~FileService()
        {
            // The finalizer and Dispose() both end in Dispose(bool), so the native file service is
            // deleted even if the caller never disposes it.
            this.Dispose(false);
        }

        #endregion

        #region IService

        /// <summary>
        /// Erzeugt einen neuen FileService nach einem erfolgreichen
        /// connect mit der PLCI
        /// wird die übergebene Objektnummer/der übergebene Identnumber nicht am PLC gefunden
        /// ist der Rückgabewert false
        /// </summary>
        /// <param name="plcHandle">Instanz der Plci Klasse</param>
        /// <returns>Gibt true zurück wenn ein FileService erfolgreich erzeugt wurde</returns>
        public bool InitService(Plci plcHandle)
        {
            // plcHandle must not be null, because its PlcIntPtr is read right away. The connection
            // is stored even when this returns false, so later calls pass the null check and then
            // stop at the service pointer check.
            this.plcConnection = plcHandle;
            // PlcIntPtr is zero before Connect and after Disconnect. In that case no native
            // service is requested and plcFileServicePtr stays zero.
            if (this.plcConnection.PlcIntPtr == IntPtr.Zero)
            {
                return false;
            }

            // The native bool is the only success signal here. InitService neither resets nor
            // checks the connection's error state.
            return FileService.FileServiceGetService(
                this.plcConnection.PlcIntPtr,
                out this.plcFileServicePtr);
        }

        #endregion

        #region IFileService

        /// <summary>
        /// Öffnet eine Datei im Lesemodus
        /// </summary>
        /// <param name="fileName">Dateiname, welcher geöffnet werden soll</param>
        /// <returns>
        /// Gibt einen FileHandle zurück welcher für die Datenübertragung verwendet wird
        /// </returns>
        public int OpenRead(string fileName)
        {
            // This check runs outside the lock because the lock object belongs to the connection
            // and cannot be read from a null one.
            Common.CheckPlciNotNull(this.plcConnection);
            // The same lock is used by Plci and by every service built on this connection. The
            // error state is kept per connection, so the reset, call and check below must not
            // interleave with another thread's call.
            lock (this.plcConnection.LockObject)
            {
                // The pointer is zero if InitService failed or after Dispose. Either way this
                // throws before the native call.
                Common.ThrowExceptionIfPointerZero(
                    this.plcFileServicePtr,
                    "PlcFileService");
                // Clearing first means CheckAndThrowError reports only what this call raised, not
                // an error left over from an earlier call.
                this.plcConnection.ResetLastError();
                // A null fileName throws ArgumentNullException from Encoding.UTF8.GetBytes. The
                // path uses single backslashes, for example root\d1.txt.
                int result = FileService.FileServiceOpenRead(
                    this.plcConnection.PlcIntPtr, 
                    this.plcFileServicePtr, 
                    Encoding.UTF8.GetBytes(fileName));
                // The handle below is only returned when no error was recorded. It must later be
                // passed to Read and Close.
                this.plcConnection.CheckAndThrowError();
                return result;
            }
        }

        /// <summary>
        /// Öffnet eine Datei im Schreibmodus
        /// </summary>
        /// <param name="fileName">Dateiname, welcher geöffnet werden soll</param>
        /// <returns>
        /// Gibt einen FileHandle zurück welcher für die Datenübertragung verwendet wird
        /// </returns>
        public int OpenWrite(string fileName)
        {
            // Same precondition as OpenRead: the connection must be set, or this throws before
            // locking.
            Common.CheckPlciNotNull(this.plcConnection);
            lock (this.plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(
                    this.plcFileServicePtr,
                    "PlcFileService");
                // Clears the error state so a stale error cannot fail this open.
                this.plcConnection.ResetLastError();
                // The name is sent as UTF-8 bytes. The returned int is the handle for Write and
                // Close.
                int result = FileService.FileServiceOpenWrite(
                    this.plcConnection.PlcIntPtr, 
                    this.plcFileServicePtr, 
                    Encoding.UTF8.GetBytes(fileName));
                // On error nothing is returned, so a failed open never gives the caller a handle.
                this.plcConnection.CheckAndThrowError();
                return result;
            }
        }

        /// <summary>
        /// Liest Daten aus der geöffneten Datei aus.
        /// </summary>
        /// <param name="fileHandle">fileHandle welcher bei OpenRead zurückgegeben wurde.</param>
        /// <param name="data">byte[] in dem die Daten ausgelesen werden sollen.</param>
        /// <param name="lengthToRead">
        /// LengthToRead gibt die Anzahl der Zeichen an die aus der Datei gelesen werden
        /// sollen (Ausgelesen wird von der aktuellen Cursorposition aus).
        /// </param>
        /// <returns>
        /// True wird zurück gegeben wenn alle Daten ausgelesen worden sind
        /// False wenn die Datei noch nicht komplett ausgelesen wurde oder nach der übergebenen Länge noch weitere Daten vorhanden sind
        /// LengthToRead=0 wird die Datei stückweise ausgelesn solange bis die Datei komplett ausgelesen wurde (Kopiert wird max. ~1 MB)
        /// </returns>
        public bool Read(
            int fileHandle,
            out byte[] data,
            int lengthToRead)
        {
            Common.CheckPlciNotNull(this.plcConnection);
            lock (this.plcConnection.LockObject)
            {
                // The native read fills this CArray. Its pointer is passed by ref, and the bytes
                // are copied out of it afterwards.
                CArray<byte> resultData = new CArray<byte>();
                IntPtr tempByteData = resultData.ObjectIntPtr;
                // This check sits inside the lock, like in every other method, but after the
                // CArray is created.
                Common.ThrowExceptionIfPointerZero(
                    this.plcFileServicePtr,
                    "PlcFileService");
                this.plcConnection.ResetLastError();
                // true means the file has been read to its end. false means more data remains, so
                // callers loop until true. A lengthToRead of 0 reads the next chunk, which holds
                // at most about 1 MB.
                bool plcResult = FileService.FileServiceRead(
                    this.plcConnection.PlcIntPtr, 
                    this.plcFileServicePtr, 
                    fileHandle, 
                    ref tempByteData, 
                    lengthToRead);
                // The copy is element by element through GetElement. A Size of 0 gives an empty
                // array, never null; a Size of 3 gives data.Length 3.
                data = new byte[resultData.Size];
                for (int i = 0; i < resultData.Size; i++)
                {
                    data[i] = resultData.GetElement(i);                    
                }

                // The error check comes after the copy, so the out array is assigned even on the
                // path that throws.
                this.plcConnection.CheckAndThrowError();
                // The caller needs this flag to know whether to call Read again with the same
                // handle.
                return plcResult;
            }
        }

        /// <summary>
        /// Schreibt Daten in eine geöffnet Datei anhand des FileHandles Länge =0 wird die Datei stückweise geschrieben.
        /// </summary>
        /// <param name="fileHandle">FileHandle welcher bei OpenWrite zurück gegeben wurde!</param>
        /// <param name="data">byte[] welches in die Datei geschrieben werden soll!</param>
        public void Write(
            int fileHandle,
            byte[] data)
        {
            // data must not be null, because data.Length is read for the native length argument.
            Common.CheckPlciNotNull(this.plcConnection);
            lock (this.plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(
                    this.plcFileServicePtr,
                    "PlcFileService");
                // Clears the error state so only this write's outcome is checked.
                this.plcConnection.ResetLastError();
                // The whole array length is always sent. A file written in pieces is split into
                // separate arrays by the caller, and each piece has the positive length the native
                // side needs for partial writes. GetTransferPaketSize gives a chunk size for this.
                FileService.FileServiceWrite(
                    this.plcConnection.PlcIntPtr, 
                    this.plcFileServicePtr, 
                    fileHandle, 
                    data, 
                    data.Length);
                // Native write returns nothing, so the error state is the only way a failed write
                // shows up.
                this.plcConnection.CheckAndThrowError();
            }
        }

        /// <summary>
        /// Schließt eine vorher geöffnete Datei
        /// </summary>
        /// <param name="fileHandle">fileHandle welcher beim OpenRead/OpenWrite benutzt wurde.</param>
        public void Close(int fileHandle)
        {
            // fileHandle is the value returned by OpenRead or OpenWrite on this same service.
            Common.CheckPlciNotNull(this.plcConnection);
            lock (this.plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(
                    this.plcFileServicePtr,
                    "PlcFileService");
                // Clears the error state so a failed close is reported as its own error.
                this.plcConnection.ResetLastError();
                FileService.FileServiceClose(
                    this.plcConnection.PlcIntPtr,
                    this.plcFileServicePtr,
                    fileHandle);
                this.plcConnection.CheckAndThrowError();
            }
        }

        /// <summary>
        /// Löscht eine Datei endgültig vom PLC (muss eigentlich mit Close geschlossen werden)
        /// </summary>
        /// <param name="fileName">Dateiname welcher gelöscht werden soll</param>
        public void RemoveFile(string fileName)
        {
            // The file is removed by name, not by handle. The native summary says it should have
            // been closed with Close first.
            Common.CheckPlciNotNull(this.plcConnection);
            lock (this.plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(
                    this.plcFileServicePtr,
                    "PlcFileService");
                this.plcConnection.ResetLastError();
                // The name is sent as UTF-8 bytes with single backslashes. A null name throws
                // before the native call.
                FileService.FileServiceRemoveFile(
                    this.plcConnection.PlcIntPtr,
                    this.plcFileServicePtr,
                    Encoding.UTF8.GetBytes(fileName));
                this.plcConnection.CheckAndThrowError();
            }
        }

        /// <summary>
        /// Gibt die Datenpacketgröße der Kommunikationsressource an
        /// (wird meist verwendet wenn bspw. eine Datei an einem Stück in das PLC geschrieben werden soll)
        /// </summary>
        /// <returns>Zeigt die Paketgröße des Transportmediums an.(UDP -> maximale UDP Packetgröße; Serieller Port-> Baudrate...)</returns>
        public uint GetTransferPaketSize()
        {
            // The result depends on the transport: for UDP it is the maximum packet size, for a
            // serial port the baud rate. So it is not always a byte count.
            Common.CheckPlciNotNull(this.plcConnection);
            lock (this.plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(
                    this.plcFileServicePtr,
                    "PlcFileService");
                this.plcConnection.ResetLastError();
                // The uint result is only returned after the error check passes.
                uint result = FileService.FileServiceGetTransferPaketSize(
                    this.plcConnection.PlcIntPtr, 
                    this.plcFileServicePtr);
                this.plcConnection.CheckAndThrowError();
                return result;
            }
        }

        #endregion

        #region IDisposable Methoden

        /// <summary>
        /// Diese Methode Räumt die Native FileService Instanz
        /// </summary>
        public void Dispose()
        {
            // Releases the native service now. The call below then stops the finalizer from
            // repeating the work.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Räumt die Native FileService Instanz auf
        /// </summary>
        /// <param name="disposing">wird diese Methode schon von einem Destruktor aufgerufen</param>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose, or the finalizer after Dispose, does nothing.
            if (this.disposed)
            {
                return;
            }

            // The pointer is zero if InitService never got a service. Then there is nothing to
            // delete.
            if (this.plcFileServicePtr != IntPtr.Zero)
            {
                // The pointer is cleared right after deletion, so later method calls throw at the
                // pointer check instead of passing a deleted handle.
                FileService.FileServiceDelete(this.plcFileServicePtr);
                this.plcFileServicePtr = IntPtr.Zero;
            }

            this.disposed = true;
        }

        #endregion
    }
}
