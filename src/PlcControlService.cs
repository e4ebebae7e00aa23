namespace RenbeTo.PlciDotNet
{
    using System;
    using System.Runtime.InteropServices;

    using RenbeTo.PlciDotNet.Internal;

    /// <summary>
    /// Diese Klasse repräsentiert den PlcControlService des PLCs
    /// auf dieser Klasse werden alle Methoden angeboten die für die
    /// Steuerung des PLCs wichtig sind (Reset, Stop, Start...)
    /// </summary>
    public class PlcControlService : IService, IPlcControlService
    {
        #region NativeMethods

        /// <summary>
        /// Erzeugt einen neuen PlcControlService zum PLC
        /// wird die übergebene Objektnummer nicht am PLC gefunden
        /// ist der Rückgabewert false
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">
        /// PlcControlService welcher ggf. kontrolliert werden soll
        /// </param>
        /// <returns>
        /// Gibt true zurück wenn eine gültige Instanz von PlcControlService
        /// erzeugt wurde
        /// </returns>
        [DllImport(Plci.NativeDllPath, EntryPoint = "PlcControlServiceGetService")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool PlcControlServiceGetService(
            IntPtr plcHandle,
            out IntPtr serviceHandle);

        /// <summary>
        /// Löscht den angegebenen PlcControlService vom PLC
        /// </summary>
        /// <param name="serviceHandle">
        /// Plc.NativePointerPlcControlService welcher gelöscht werden soll
        /// </param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "PlcControlServiceDelete")]
        private static extern int PlcControlServiceDelete(IntPtr serviceHandle);

        /// <summary>
        /// Startet das Connectete PLC
        /// PlcBootmodeDeleted wird verwendet wenn ein reset erfolgen soll und die Bootprojekte
        /// (gespeichert im Flashspeicher) gelöscht werden sollen
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">
        /// ControlServiceDiesem Dienst soll der Starttype mitgeteilt werden
        /// </param>
        /// <param name="startmode">
        /// Startmode definiert den Start des PLCs. Werte können zwischen 0 und 2
        /// verwendet wird.
        /// (
        /// 0-> Stoppt das PLC (ohne Warmstart)
        /// 1-> Startet das PLC (ohne Warmstart)
        /// 2-> Wie 1 aber zusätzlich wird das Applikationsprogramm neu geladen)
        /// )
        /// </param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "PlcControlServiceStartPlc")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool PlcControlServiceStartPlc(
            IntPtr plcHandle,
            IntPtr serviceHandle,
            int startmode);

        /// <summary>
        /// Stopt das Connectete PLC.
        /// (Nachdem der BPLC Kernel gestopt wurde muss ein Start
        /// mit den entsprechenden BootParametern durchgeführt werden
        /// sonst liegt das PLC im Factory Modus. KEIN COLDSTART!)
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">ControlServiceDiesem Dienst soll der Starttype mitgeteilt werden</param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "PlcControlServiceStopPlc")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool PlcControlServiceStopPlc(
            IntPtr plcHandle,
            IntPtr serviceHandle);

        /// <summary>
        /// Reset für das PLC
        /// PlcBootmodeDeleted wird verwendet wenn ein reset erfolgen soll und die
        /// Bootprojekte (gespeichert im Flashspeicher) gelöscht werden sollen.
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">
        /// ControlServiceDiesem Dienst soll der Starttype mitgeteilt werden
        /// </param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "PlcControlServiceReset")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool PlcControlServiceReset(
            IntPtr plcHandle,
            IntPtr serviceHandle);

        /// <summary>
        /// Es soll ein bestehendes Bootprojekt aktiviert werden
        /// Achtung es wird danach ein Reset vom PLC durchgeführt
        /// (Bootprojekt muss unter dem Tool richtig angelegt werden)
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">
        /// ControlServiceDiesem Dienst soll der Starttype mitgeteilt werden
        /// </param>
        [DllImport(
            Plci.NativeDllPath,
            EntryPoint = "PlcControlServiceActivateBootProject")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool PlcControlServiceActivateBootProject(
            IntPtr plcHandle,
            IntPtr serviceHandle);

        /// <summary>
        /// Es soll ein Bootprojekt gelöscht werden. 
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">ControlServiceDiesem Dienst soll der Starttype mitgeteilt werden</param>
        [DllImport(
            Plci.NativeDllPath,
            EntryPoint = "PlcControlServiceDeleteBootProject")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool PlcControlServiceDeleteBootProject(
            IntPtr plcHandle,
            IntPtr serviceHandle);

        #endregion

        #region Member Variables

        /// <summary>
        /// Zeiger auf den PlcControlService
        /// </summary>
        private IntPtr plcControlServicePtr = IntPtr.Zero;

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
        /// Konstruktor der PlcControlService Klasse nur über InitService zu Verwenden
        /// (Wird implizit über Plc.GetService aufgerufen)
        /// </summary>
        public PlcControlService()
        {
            // The connection stays null until InitService, so every control method throws at
            // CheckPlciNotNull before that.
            this.plcConnection = null;
        }

        /// <summary>
        /// Destruktor der PlcControlService Klasse
        /// </summary>
        ~PlcControlService()
        {
            // The finalizer releases the native control service if Dispose was never called.
            this.Dispose(false);
        }

        #endregion

        #region IService

        /// <summary>
        /// Erzeugt einen neuen PlcControlService nach einem erfolgreichen
        /// connect mit der PLCI
        /// wird die übergebene Objektnummer/der übergebene Identnumber nicht am PLC gefunden
        /// ist der Rückgabewert false
        /// </summary>
        /// <param name="plcHandle">Instanz der Plci Klasse</param>
        /// <returns>Gibt true zurück wenn ein PlcControlService erfolgreich erzeugt wurde</returns>
        public bool InitService(Plci plcHandle)
        {
            // plcHandle must not be null. The connection is kept even when the native service
            // cannot be obtained.
            this.plcConnection = plcHandle;
            // Without a native Plci instance no service is requested, and the service pointer
            // stays zero.
            if (this.plcConnection.PlcIntPtr == IntPtr.Zero)
            {
                return false;
            }

            // The native bool is returned as it is. No error state is reset or checked here.
            return PlcControlService.PlcControlServiceGetService(
                this.plcConnection.PlcIntPtr,
                out this.plcControlServicePtr);
        }

        #endregion

        #region IPlcControlService

        /// <summary>
        /// Stopt das Connectete PLC.
        /// (Nachdem der BPLC Kernel gestopt wurde muss ein Start
        /// mit den entsprechenden BootParametern durchgeführt werden
        /// sonst liegt das PLC im Factory Modus. KEIN COLDSTART!)
        /// </summary>
        public void StopPlc()
        {
            // The connection must be set before its lock can be taken.
            Common.CheckPlciNotNull(this.plcConnection);
            // The lock serialises this call with every other call on the same connection. This
            // keeps the reset, call and check sequence below from interleaving.
            lock (this.plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(
                    this.plcControlServicePtr,
                    "PlcControlService");
                // Clears the error state so only errors from this stop are reported.
                this.plcConnection.ResetLastError();
                // The native bool result is not used; only the error state decides whether this
                // throws. After a stop, a start with the matching boot parameters is needed, or
                // the controller stays in factory mode.
                PlcControlService.PlcControlServiceStopPlc(
                    this.plcConnection.PlcIntPtr,
                    this.plcControlServicePtr);
                this.plcConnection.CheckAndThrowError();
            }
        }

        /// <summary>
        /// Startet das Connectete PLC
        /// PlcBootmodeDeleted wird verwendet wenn ein reset erfolgen soll und die Bootprojekte
        /// (gespeichert im Flashspeicher) gelöscht werden sollen
        /// </summary>
        /// <param name="mode">
        /// Der Startmode definiert den Start des PLCs. Werte können zwischen 0 und 2
        /// verwendet wird.
        /// (
        /// 0-> Stoppt das PLC (ohne Warmstart)
        /// 1-> Startet das PLC (ohne Warmstart)
        /// 2-> Wie 1 aber zusätzlich wird das Applikationsprogramm neu geladen)
        /// )
        /// </param>
        public void StartPlc(StartMode mode)
        {
            // The connection must be set before its lock can be taken.
            Common.CheckPlciNotNull(this.plcConnection);
            lock (this.plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(
                    this.plcControlServicePtr,
                    "PlcControlService");
                // Clears the error state so only errors from this start are reported.
                this.plcConnection.ResetLastError();
                // The StartMode value is cast to its integer and passed on unchecked. The native
                // side expects 0 (stop), 1 (start) or 2 (start and reload the application
                // program).
                PlcControlService.PlcControlServiceStartPlc(
                    this.plcConnection.PlcIntPtr,
                    this.plcControlServicePtr,
                    (int)mode);
                // Like the other control calls, success is decided by the error state, not by the
                // native bool.
                this.plcConnection.CheckAndThrowError();
            }
        }

        /// <summary>
        /// Reset für das PLC
        /// PlcBootmodeDeleted wird verwendet wenn ein reset erfolgen soll und die
        /// Bootprojekte (gespeichert im Flashspeicher) gelöscht werden sollen.
        /// </summary>
        public void Reset()
        {
            Common.CheckPlciNotNull(this.plcConnection);
            lock (this.plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(
                    this.plcControlServicePtr,
                    "PlcControlService");
                // Clears the error state so only errors from this reset are reported.
                this.plcConnection.ResetLastError();
                // The native bool result is not used; only the error state decides whether this
                // throws.
                PlcControlService.PlcControlServiceReset(
                    this.plcConnection.PlcIntPtr,
                    this.plcControlServicePtr);
                this.plcConnection.CheckAndThrowError();
            }
        }

        /// <summary>
        /// Es soll ein bestehendes Bootprojekt aktiviert werden
        /// Achtung es wird danach ein Reset vom PLC durchgeführt
        /// (Bootprojekt muss unter dem Tool richtig angelegt werden)
        /// </summary>
        public void ActivateBootProject()
        {
            Common.CheckPlciNotNull(this.plcConnection);
            lock (this.plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(
                    this.plcControlServicePtr,
                    "PlcControlService");
                // Clears the error state so only errors from this activation are reported.
                this.plcConnection.ResetLastError();
                // The controller resets after activation. The boot project must already exist on
                // the device.
                PlcControlService.PlcControlServiceActivateBootProject(
                    this.plcConnection.PlcIntPtr,
                    this.plcControlServicePtr);
                this.plcConnection.CheckAndThrowError();
            }
        }

        /// <summary>
        /// Es soll ein Bootprojekt gelöscht werden. 
        /// </summary>
        public void DeleteBootProject()
        {
            Common.CheckPlciNotNull(this.plcConnection);
            lock (this.plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(
                    this.plcControlServicePtr,
                    "PlcControlService");
                // Clears the error state so only errors from this deletion are reported.
                this.plcConnection.ResetLastError();
                // The native bool result is not used; a failed deletion shows up only through the
                // error state.
                PlcControlService.PlcControlServiceDeleteBootProject(
                    this.plcConnection.PlcIntPtr,
                    this.plcControlServicePtr);
                this.plcConnection.CheckAndThrowError();
            }
        }

        #endregion

        #region IDisposable Methoden

        /// <summary>
        /// Diese Methode Räumt die Native PlcControlService Instanz
        /// </summary>
        public void Dispose()
        {
            // Releases the native service now. The call below keeps the finalizer from running
            // afterwards.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Räumt die Native PlcControlService Instanz auf
        /// </summary>
        /// <param name="disposing">
        /// wird diese Methode schon von einem Destruktor aufgerufen
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls, or the finalizer after Dispose, do nothing.
            if (this.disposed)
            {
                return;
            }

            if (this.plcControlServicePtr != IntPtr.Zero)
            {
                // The int returned by the native delete is not used. The pointer is cleared right
                // after so later calls throw at the pointer check.
                PlcControlService.PlcControlServiceDelete(this.plcControlServicePtr);
                this.plcControlServicePtr = IntPtr.Zero;
            }

            this.disposed = true;
        }

        #endregion
    }
}
