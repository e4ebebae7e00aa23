namespace RenbeTo.PlciDotNet
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Reflection;

    using RenbeTo.PlciDotNet.Exception;
    using RenbeTo.PlciDotNet.Internal;

    /// <summary>
    /// Diese Klasse repräsentiert das PLCInterface (Verbindung zur Ethernet Bridge) des PLCs
    /// auf dieser Klasse werden alle Methoden und Properties angeboten die für
    /// die TCP/IP Kommunikation mit dem PLC notwendig sind.
    /// Über PLCInterface kann die Verbindung zur Bridge eingerichtet/beendet werden.
    /// und die Dienste des PLCs gestartet werden.
    /// </summary>
    public class Plci : IDisposable
    {
        #region Member Variables

        /// <summary>
        /// Name der nativen Bridge Bibliothek
        /// </summary>
        internal const string NativeDllPath = "PlciBridge.dll";

        /// <summary>
        /// Wurde das Dispose bereits aufgerufen
        /// </summary>
        private bool disposed;

        #endregion

        #region NativeMethods

        /// <summary>
        /// Instanzieren der CPlci Klasse
        /// Gibt den Zeiger auf die CPlci Klasse auf dem Native Heap zurück.
        /// Wird der Zeiger als NULL zurück gegeben wurde die Instanz nicht erzeugt.
        /// </summary>
        /// <returns>NativePointer der Plc Instanz</returns>
        [DllImport(NativeDllPath, EntryPoint = "CPlciCreateInstance")]
        private static extern IntPtr CPlciCreateInstance();

        /// <summary>
        /// Freigabe des Zeiger Speicher auf dem Native Heap.
        /// </summary>
        /// <param name="plcHandle">NativePointer der PLCI Class</param>
        [DllImport(NativeDllPath, EntryPoint = "CPlciDisposeInstance")]
        private static extern void CPlciDisposeInstance(IntPtr plcHandle);

        /// <summary>
        /// Connect zum PLC nach einem erneuten aufruf (nach einem erfolgreichen aufruf)
        /// von Connect wird kein Kontakt mehr zum PLC aufgenommen!
        /// </summary>
        /// <param name="plcHandle">NativePointer der PLCI Class</param>
        /// <param name="address">IP Adresse des Plcs (Die IP Adresse als char Pointer "XXX.XXX.XXX.XXX", z.B. "172.16.88.88".)</param>
        /// <param name="port">IP Port des Plcs</param>
        /// <param name="timeout">Timeout für die UDP/TPC Verbindung zum PLC in Millisekunden</param>
        /// <returns>Gibt den Erfolg des Aufrufes zurück</returns>
        [DllImport(NativeDllPath, EntryPoint = "CPlciConnect", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CPlciConnect(
            IntPtr plcHandle,
            byte[] address,
            UInt16 port,
            UInt16 timeout);

        /// <summary>
        /// Connect zum PLC nach einem erneuten aufruf (nach einem erfolgreichen aufruf) von Connect
        /// wird kein Kontakt mehr zum PLC aufgenommen!
        /// </summary>
        /// <param name="plcHandle">NativePointer der PLCI Class</param>
        /// <param name="connectionString">ConnectionString (Format: SOCKETTYP://IPADRESSE:PORT)</param>
        /// <returns>Gibt den Erfolg des Aufrufes zurück</returns>
        [DllImport(NativeDllPath, EntryPoint = "CPlciConnectStr", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CPlciConnectStr(
            IntPtr plcHandle,
            string connectionString);

        /// <summary>
        /// Gibt zuletzt aufgetretenen Fehler aus.
        /// Wird nach jedem Fehlerfall auf ErrorCode Null gesetzt.
        /// </summary>
        /// <param name="plcHandle">NativePointer der PLCI Class</param>
        /// <param name="lastError">Fehlerstruktur welche den Fehlerzustand der letzten Operation zurückgibt</param>
        [DllImport(NativeDllPath, EntryPoint = "CPlciGetLastError")]
        private static extern void CPlciGetLastError(
            IntPtr plcHandle,
            [MarshalAs(UnmanagedType.Struct)]
            ref PlciExceptionData lastError);

        /// <summary>
        /// Reset LastError die nachfolgenden Aufrufe zu resetten und zu ignorieren.
        /// </summary>
        /// <param name="plcHandle">NativePointer der PLCI Class</param>
        [DllImport(NativeDllPath, EntryPoint = "CPlciResetLastError")]
        private static extern void CPlciResetLastError(
            IntPtr plcHandle);

        /// <summary>
        /// Disconnect vom PLC (UDP/TCP Verbindung zum Bridge/PLC wird beendet).
        /// </summary>
        /// <param name="plcHandle">NativePointer der PLCI Class</param>
        [DllImport(NativeDllPath, EntryPoint = "CPlciDisconnect")]
        private static extern void CPlciDisconnect(IntPtr plcHandle);

        #endregion

        /// <summary>
        /// Konstruktor der Plci Klasse
        /// </summary>
        public Plci()
        {
            // The connection string stays empty unless the string-based Connect overload is used.
            this.ConectionString = string.Empty;
            // All services created from this instance lock on this object. It must stay the same
            // object for the life of the connection, or calls on one connection stop being
            // serialised.
            this.LockObject = new object();
        }

        /// <summary>
        /// Destruktor der Plci Klasse
        /// </summary>
        ~Plci()
        {
            // The finalizer disconnects and frees the native instance if Dispose was never called.
            this.Dispose(false);
        }

        #region Properties

        /// <summary>
        /// Plci NativePointer
        /// </summary>
        internal IntPtr PlcIntPtr { get; private set; }

        /// <summary>
        /// zeigt ob das Plci Object gelockt ist
        /// </summary>
        internal object LockObject { get; set; }

        /// <summary>
        /// IP Adresse des PLCs
        /// </summary>
        public IPAddress Address { get; private set; }

        /// <summary>
        /// IP Port
        /// </summary>
        public ushort Port { get; private set; }

        /// <summary>
        /// Timeout
        /// </summary>
        public ushort Timeout { get; private set; }

        /// <summary>
        /// Connection string (Format: SOCKETTYP://IPADRESSE:PORT)
        /// </summary>
        public string ConectionString { get; private set; }

        #endregion

        #region Connectmethods

        /// <summary>
        /// Mit dieser Methode kann ein Verbindung zum
        /// PLC aufgebaut werden. Wenn bereits ein Verbindung
        /// besteht, wird ein erneuter Connect ignoriert.
        /// </summary>
        /// <param name="address">IP Adresse des PLCs (Format xxx.xxx.xxx.xxx)</param>
        /// <param name="port">IP Port mit dem der Kontakt aufgenommen werden soll</param>
        /// <param name="timeout">Timeout für den Kontakt in Millisekunden</param>
        public void Connect(string address, ushort port, ushort timeout)
        {
            // The instance is created and connected inside the lock. Other threads wait until
            // PlcIntPtr is either zero or fully set up.
            lock (this.LockObject)
            {
                // Once an instance exists, any further Connect is ignored, even with another
                // address. The instance stays after a failed connect, so a retry needs Disconnect
                // first.
                if (this.PlcIntPtr == IntPtr.Zero)
                {
                    this.PlcIntPtr = CPlciCreateInstance();
                    // A null or empty address still creates the native instance but connects
                    // nothing. PlcIntPtr is then non-zero and GetService proceeds.
                    if (!string.IsNullOrEmpty(address))
                    {
                        this.Address = IPAddress.Parse(address);
                        this.Port = port;
                        this.Timeout = timeout;
                        // The original string is sent as UTF-8 bytes, not the parsed Address.
                        if (!CPlciConnect(this.PlcIntPtr, Encoding.UTF8.GetBytes(address + "\0"), this.Port, this.Timeout))
                        {
                            // A failed connect raises an exception built from the native error
                            // state.
                            PlciException.ThrowSpecializedError(this.GetLastError());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mit dieser Methode kann ein Verbindung zum
        /// PLC aufgebaut werden. Wenn bereits ein Verbindung
        /// besteht, wird ein erneuter Connect ignoriert.
        /// </summary>
        /// <param name="address">IP Adresse des PLCs (Format xxx.xxx.xxx.xxx)</param>
        public void Connect(string address)
        {
            lock (this.LockObject)
            {
                if (this.PlcIntPtr == IntPtr.Zero)
                {
                    this.PlcIntPtr = CPlciCreateInstance();
                    if (!string.IsNullOrEmpty(address))
                    {
                        this.Address = IPAddress.Parse(address);
                        // Defaults for this overload: port 41100 and a timeout of 2000 ms.
                        this.Port = 41100;
                        this.Timeout = 2000;
                        if (!CPlciConnect(
                                this.PlcIntPtr,
                                Encoding.UTF8.GetBytes(address + "\0"),
                                this.Port,
                                this.Timeout))
                        {
                            // A failed connect raises an exception built from the native error
                            // state.
                            PlciException.ThrowSpecializedError(this.GetLastError());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mit dieser Methode kann ein Verbindung zum
        /// PLC aufgebaut werden. Wenn bereits ein Verbindung
        /// besteht, wird ein erneuter Connect ignoriert.
        /// </summary>
        /// <param name="address">IP Adresse des PLCs (Format xxx.xxx.xxx.xxx)</param>
        /// <param name="connectionString">ConnectionString (Format: SOCKETTYP://IPADRESSE:PORT)</param>
        public void Connect(string address, string connectionString)
        {
            lock (this.LockObject)
            {
                if (this.PlcIntPtr == IntPtr.Zero)
                {
                    this.PlcIntPtr = CPlciCreateInstance();
                    // A null or empty connection string creates the instance without connecting.
                    if (!string.IsNullOrEmpty(connectionString))
                    {
                        this.ConectionString = connectionString;
                        if (!CPlciConnectStr(this.PlcIntPtr, this.ConectionString))
                        {
                            PlciException.ThrowSpecializedError(this.GetLastError());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Diese Methode beendet die Verbindung zum PLC.
        /// (Es wird kein Disconnect angeschickt. Die Kommunikationsressource wird wieder freigegeben.)
        /// </summary>
        public void Disconnect()
        {
            // A call without an instance does nothing, so Disconnect can be called repeatedly.
            lock (this.LockObject)
            {
                if (this.PlcIntPtr != IntPtr.Zero)
                {
                    IntPtr temp = this.PlcIntPtr;
                    // The pointer is cleared before the native calls, so InitService and
                    // GetService see no connection from here on. Services already created keep
                    // their own service pointers.
                    this.PlcIntPtr = IntPtr.Zero;
                    CPlciDisconnect(temp);
                    // The disconnect must come before the instance is freed, because it still uses
                    // the pointer.
                    CPlciDisposeInstance(temp);
                }
            }
        }

        #endregion

        #region Errorhandling Methoden

        /// <summary>
        /// Gibt zuletzt aufgetretenen Fehler aus.
        /// Wird nach jedem Fehlerfall auf ErrorCode Null gesetzt.
        /// </summary>
        /// <returns>
        /// Fehlerstruktur welche den Fehlerzustand der letzten Operation zurückgibt.
        /// </returns>
        internal PlciExceptionData GetLastError()
        {
            PlciExceptionData lastError = new PlciExceptionData();
            // The error is read from the current native instance. After Disconnect that pointer is
            // zero.
            CPlciGetLastError(this.PlcIntPtr, ref lastError);
            return lastError;
        }

        /// <summary>
        /// Prüft ob ein Fehler aufgetreten ist wenn ja
        /// wird diese wird eine Exception geworfen.
        /// </summary>
        internal void CheckAndThrowError()
        {
            // The error is read twice, once to test the code and once to build the exception.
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
            // The services call this under the shared lock right before each native call.
            CPlciResetLastError(this.PlcIntPtr);
        }

        #endregion

        #region Service Methoden

        /// <summary>
        /// Liefert ein bestimmtes IPlcService Object zurück:
        /// (PlcControlService, 
        /// FileService,
        /// LdInstanceService,
        /// OnlineMetaDataParserService,
        /// RtcService)
        /// </summary>
        /// <typeparam name="T">Erwünschtes IPLCService Object</typeparam>
        /// <returns>Erwünschtes IPLCService Object</returns>
        public T GetService<T>()
        {
            lock (this.LockObject)
            {
                object serviceObject = null;
                // Without a native instance, nothing is created and the result is null.
                if (this.PlcIntPtr != IntPtr.Zero)
                {
                    try
                    {
                        // The assembly is loaded by the simple name PlciDotNet. If that name
                        // changes, the load fails and the catch below returns null.
                        Assembly assembly = Assembly.Load("PlciDotNet");
                        // This takes the first class that implements T, so T is expected to be an
                        // interface; for example, IFileService gives FileService. If no class
                        // matches, First throws and the result is null.
                        Type t = assembly.GetTypes()
                                .First(
                                    m =>
                                    m.IsClass
                                    && m.GetInterfaces().Contains(typeof(T)));
                        // The class needs a public parameterless constructor. The service
                        // constructors leave the connection null until InitService runs.
                        serviceObject = Activator.CreateInstance(t);
                        if (serviceObject != null)
                        {
                            // Only IService types are returned. Any other matching class gives
                            // null.
                            IService service = serviceObject as IService;
                            if (service != null)
                            {
                                // The InitService result is not used. A service whose init failed
                                // is still returned, and its methods then throw at the pointer
                                // check.
                                service.InitService(this);
                            }
                            else
                            {
                                serviceObject = null;
                            }
                        }
                    }
                    catch
                    {
                        // Every exception, including ones from InitService, ends in a null result.
                        serviceObject = null;
                    }
                }

                return (T)serviceObject;
            }
        }

        #endregion

        #region IDisposable Methoden

        /// <summary>
        /// Diese Methode Räumt die Native PLCI Instanz
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Räumt die Native PLCI Instanz auf, wenn noch nicht
        /// bereits vorher ein Dispose ausgeführt worden ist.
        /// </summary>
        /// <param name="disposing">wird diese Methode schon von einem Destruktor aufgerufen</param>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose takes the same lock as Connect and the services, even when called from the
            // finalizer.
            lock (this.LockObject)
            {
                if (this.disposed)
                {
                    return;
                }

                if (this.PlcIntPtr != IntPtr.Zero)
                {
                    // Disconnect takes this lock again. Monitor locks are reentrant on the same
                    // thread, so the nested lock does not block.
                    this.Disconnect();
                }

                this.disposed = true;
            }
        }

        #endregion
    }
}
