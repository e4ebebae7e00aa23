namespace RenbeTo.PlciDotNet
{
    using System;
    using System.Runtime.InteropServices;

    using RenbeTo.PlciDotNet.Internal;
    using RenbeTo.PlciDotNet.Exception;

    /// <summary>
    /// Diese Klasse repräsentiert den MetaDataParser des PLCs
    /// auf dieser Klasse werden alle Methoden angeboten die benötigt werden
    /// um den OnlineMetaDataBaum für das PLC zu parsen.
    /// </summary>
    public class MetaDataParser : IDisposable
    {
        #region NativeMethods

        /// <summary>
        /// Gibt zuletzt aufgetretenen Fehler aus.
        /// Wird nach jedem Fehlerfall auf ErrorCode Null gesetzt.
        /// </summary>
        /// <param name="lastError">Fehlerstruktur welche den Fehlerzustand der letzten Operation zurückgibt</param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "MetaDataParserGetLastError")]
        private static extern void MetaDataParserGetLastError(
            [MarshalAs(UnmanagedType.Struct)]
            ref PlciExceptionData lastError);

        /// <summary>
        /// Reset LastError die nachfolgenden Aufrufe zu resetten und zu ignorieren.
        /// </summary>
        [DllImport(Plci.NativeDllPath, EntryPoint = "MetaDataParserResetLastError")]
        private static extern void MetaDataParserResetLastError();

        /// <summary>
        /// Erzeugt einen MetaDataParser
        /// nach erfolgreicher Konstruktion ist der rückgabewert true
        /// konnte der MetaDataParser nicht erzeugt werden ist der Rückgabewert false
        /// </summary>
        /// <param name="apiHandle">NativePointer der MetaDataParser Klasse</param>
        /// <returns>Gibt true zurück wenn der MetaDataParser erfolgreich erzeugt wurde</returns>
        [DllImport(Plci.NativeDllPath, EntryPoint = "MetaDataParserGetObject")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool MetaDataParserGetObject(
            out IntPtr apiHandle);

        /// <summary>
        /// Löscht den Native MetaDataParser
        /// </summary>
        /// <param name="apiHandle">NativePointer der MetaDataParser Klasse</param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "MetaDataParserDeleteObject")]
        private static extern void MetaDataParserDeleteObject(
            IntPtr apiHandle);

        /// <summary>
        /// Initialisiert den MetaDataParser mit den angegebenen Metadaten
        /// </summary>
        /// <param name="apiHandle">NativePointer der MetaDataParser Klasse</param>
        /// <param name="metaData">MetaData welche geparst werden sollen Format siehe CArray</param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "MetaDataParserInit")]
        private static extern void MetaDataParserInit(
            IntPtr apiHandle,
            ref IntPtr metaData);

        /// <summary>
        /// Gibt das MetaElement Object des Root-Elements zurück.
        /// </summary>
        /// <param name="apiHandle">NativePointer der MetaDataParser Klasse</param>
        /// <returns>
        /// Wurzelelement des MetaData
        /// </returns>
        [DllImport(Plci.NativeDllPath, EntryPoint = "MetaDataParserGetMetaRoot")]
        private static extern IntPtr MetaDataParserGetMetaRoot(
            IntPtr apiHandle);

        #endregion

        #region Member Variables

        /// <summary>
        /// Zeiger auf den MetaDataParser
        /// </summary>
        private IntPtr metaDataParserPtr = IntPtr.Zero;

        /// <summary>
        /// Wurde das Dispose bereits aufgerufen
        /// </summary>
        private bool disposed;

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Konstruktor der MetaDataParser Klasse
        /// </summary>
        public MetaDataParser()
        {
            // The parser needs no Plci connection. It is created directly in the bridge library
            // and owns its native object until Dispose.
            MetaDataParserGetObject(out this.metaDataParserPtr);
        }

        /// <summary>
        /// Destruktor der MetaDataParser Klasse
        /// </summary>
        ~MetaDataParser()
        {
            // The finalizer routes to Dispose(false), so the native parser is deleted even without
            // an explicit Dispose.
            this.Dispose(false);
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Initialisiert den MetaDataParser mit den angegebenen Metadaten.
        /// </summary>
        /// <param name="metaData">MetaData Daten welche geparst werden sollen Format siehe CArray</param>
        public void Init(byte[] metaData)
        {
            // The bytes are wrapped in a CArray, whose native object pointer is what Init
            // receives. Call this before GetMetaRoot, which returns the root of the data passed
            // here.
            CArray<byte> tempByteData = new CArray<byte>(metaData);
            IntPtr tempByteArray = tempByteData.ObjectIntPtr;
            this.ResetLastError();
            MetaDataParserInit(this.metaDataParserPtr, ref tempByteArray);
            this.CheckAndThrowError();
        }

        /// <summary>
        /// Gibt das MetaElement Object des Root-Elements zurück.
        /// </summary>
        /// <returns>
        /// MetaElement des Wurzelelements des MetaData
        /// </returns>
        public MetaElement GetMetaRoot()
        {
            // The parser error functions take no handle, so one error state is shared by every
            // MetaDataParser instance. Resetting here clears errors raised by other instances too.
            this.ResetLastError();
            IntPtr result = MetaDataParserGetMetaRoot(this.metaDataParserPtr);
            this.CheckAndThrowError();
            // The native root pointer is wrapped as it is. The MetaElement refers to data inside
            // this parser's native object.
            return new MetaElement(result);
        }

        #endregion

        #region Errorhandling Methoden

        /// <summary>
        /// Gibt zuletzt aufgetretenen Fehler aus.
        /// Wird nach jedem Fehlerfall auf ErrorCode Null gesetzt.
        /// </summary>
        /// <returns>Fehlerstruktur welche den Fehlerzustand der letzten Operation zurückgibt</returns>
        internal PlciExceptionData GetLastError()
        {
            // The struct is created here and filled by the native call through ref.
            PlciExceptionData lastError = new PlciExceptionData();
            MetaDataParserGetLastError(ref lastError);
            return lastError;
        }

        /// <summary>
        /// Prüft ob ein Fehler aufgetreten ist wenn ja
        /// wird diese wird eine Exception geworfen.
        /// </summary>
        internal void CheckAndThrowError()
        {
            // The error is read twice, once to test the code and once to build the exception.
            // Nothing between the two reads resets it.
            if (this.GetLastError().Code != 0)
            {
                PlciException.ThrowSpecializedError(this.GetLastError());
            }
        }

        /// <summary>
        /// Reset LastError die nachfolgenden Aufrufe zu resetten und zu ignorieren.
        /// </summary>
        internal void ResetLastError()
        {
            // This clears the shared parser error state, not one tied to this instance.
            MetaDataParserResetLastError();
        }

        #endregion

        #region IDisposable Methoden

        /// <summary>
        /// Diese Methode Räumt die Native MetaDataParser Instanz
        /// </summary>
        public void Dispose()
        {
            // Deletes the native parser now. The next call keeps the finalizer from running
            // afterwards.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Räumt die Native MetaDataParser Instanz auf, wenn noch
        /// nicht bereits vorher ein Dispose ausgeführt worden ist.
        /// </summary>
        /// <param name="disposing">wird diese Methode schon von einem Destruktor aufgerufen</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls, or the finalizer after Dispose, do nothing.
            if (this.disposed)
            {
                return;
            }

            if (this.metaDataParserPtr != IntPtr.Zero)
            {
                // The pointer is cleared right after deletion, so the native object is never
                // deleted twice.
                MetaDataParserDeleteObject(this.metaDataParserPtr);
                this.metaDataParserPtr = IntPtr.Zero;
            }

            this.disposed = true;
        }

        #endregion
    }
}
