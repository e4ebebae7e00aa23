namespace RenbeTo.PlciDotNet
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    using RenbeTo.PlciDotNet.Internal;

    /// <summary>
    /// This class represents the DataAccessService of the PLC. It reads and writes the PLC's
    /// variables by name and watches them through subscriptions.
    /// </summary>
    public class DataAccessService : IService, IDataAccessService
    {
        #region NativeMethods

        /// <summary>
        /// Creates a new DataAccessService on the PLC.
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">The new native DataAccessService</param>
        /// <returns>True if a valid DataAccessService was created</returns>
        [DllImport(Plci.NativeDllPath, EntryPoint = "DataAccessServiceGetService")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DataAccessServiceGetService(
            IntPtr plcHandle,
            out IntPtr serviceHandle);

        /// <summary>
        /// Deletes the given DataAccessService.
        /// </summary>
        /// <param name="serviceHandle">DataAccessService to delete</param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "DataAccessServiceDelete")]
        private static extern void DataAccessServiceDelete(IntPtr serviceHandle);

        /// <summary>
        /// Reads the values of the named variables.
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">DataAccessService to use</param>
        /// <param name="variableNames">CArray of the variable names (CString)</param>
        /// <param name="values">CArray (CObject) the values are added to</param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "DataAccessServiceReadVariables")]
        private static extern void DataAccessServiceReadVariables(
            IntPtr plcHandle,
            IntPtr serviceHandle,
            IntPtr variableNames,
            IntPtr values);

        /// <summary>
        /// Writes the values into the named variables.
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">DataAccessService to use</param>
        /// <param name="variableNames">CArray of the variable names (CString)</param>
        /// <param name="values">CArray of the values (CObject), one for each name</param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "DataAccessServiceWriteVariables")]
        private static extern void DataAccessServiceWriteVariables(
            IntPtr plcHandle,
            IntPtr serviceHandle,
            IntPtr variableNames,
            IntPtr values);

        /// <summary>
        /// Creates a subscription for the named variables.
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">DataAccessService to use</param>
        /// <param name="variableNames">CArray of the variable names (CString)</param>
        /// <returns>Handle of the native subscription</returns>
        [DllImport(Plci.NativeDllPath, EntryPoint = "DataAccessServiceCreateSubscription")]
        private static extern IntPtr DataAccessServiceCreateSubscription(
            IntPtr plcHandle,
            IntPtr serviceHandle,
            IntPtr variableNames);

        /// <summary>
        /// Reads the current values of the variables of a subscription.
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">DataAccessService to use</param>
        /// <param name="subscriptionHandle">Handle of the native subscription</param>
        /// <param name="values">CArray (CObject) the values are added to</param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "DataAccessServiceGetResponse")]
        private static extern void DataAccessServiceGetResponse(
            IntPtr plcHandle,
            IntPtr serviceHandle,
            IntPtr subscriptionHandle,
            IntPtr values);

        /// <summary>
        /// Destroys a subscription.
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">DataAccessService to use</param>
        /// <param name="subscriptionHandle">Handle of the native subscription</param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "DataAccessServiceDestroySubscription")]
        private static extern void DataAccessServiceDestroySubscription(
            IntPtr plcHandle,
            IntPtr serviceHandle,
            IntPtr subscriptionHandle);

        #endregion

        #region Member Variables

        /// <summary>
        /// Pointer to the native DataAccessService
        /// </summary>
        private IntPtr dataAccessServicePtr = IntPtr.Zero;

        /// <summary>
        /// Connection object
        /// </summary>
        private Plci plcConnection;

        /// <summary>
        /// Whether Dispose was already called
        /// </summary>
        private bool disposed;

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Constructor of the DataAccessService class, to be used through InitService only
        /// (called by Plci.GetService)
        /// </summary>
        public DataAccessService()
        {
            this.plcConnection = null;
        }

        /// <summary>
        /// Destructor of the DataAccessService class
        /// </summary>
        ~DataAccessService()
        {
            this.Dispose(false);
        }

        #endregion

        #region IService

        /// <summary>
        /// Creates the native DataAccessService after a successful connect of the Plci.
        /// </summary>
        /// <param name="plcHandle">Instance of the Plci class</param>
        /// <returns>True if the DataAccessService was created</returns>
        public bool InitService(Plci plcHandle)
        {
            this.plcConnection = plcHandle;
            if (this.plcConnection.PlcIntPtr == IntPtr.Zero)
            {
                return false;
            }

            return DataAccessService.DataAccessServiceGetService(
                this.plcConnection.PlcIntPtr,
                out this.dataAccessServicePtr);
        }

        #endregion

        #region IDataAccessService

        /// <summary>
        /// Reads variables by name.
        /// </summary>
        /// <param name="variableNames">Names of the variables to read</param>
        /// <returns>The values, each as the .NET type of its data type</returns>
        public IList<object> ReadVariables(IList<string> variableNames)
        {
            Common.CheckPlciNotNull(this.plcConnection);
            lock (this.plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(
                    this.dataAccessServicePtr,
                    "DataAccessService");
                using (CArray<string> names = new CArray<string>(variableNames))
                using (CArray<CObject> values = new CArray<CObject>())
                {
                    this.plcConnection.ResetLastError();
                    DataAccessService.DataAccessServiceReadVariables(
                        this.plcConnection.PlcIntPtr,
                        this.dataAccessServicePtr,
                        names.ObjectIntPtr,
                        values.ObjectIntPtr);
                    this.plcConnection.CheckAndThrowError();
                    return Common.CObjectsToObjects(values);
                }
            }
        }

        /// <summary>
        /// Writes the values into the variables by name.
        /// </summary>
        /// <param name="variableNames">Names of the variables to write</param>
        /// <param name="values">Values to write, one for each name</param>
        public void WriteVariables(IList<string> variableNames, IList<object> values)
        {
            Common.CheckPlciNotNull(this.plcConnection);
            lock (this.plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(
                    this.dataAccessServicePtr,
                    "DataAccessService");
                using (CArray<string> names = new CArray<string>(variableNames))
                using (CArray<CObject> cValues = new CArray<CObject>(values.Select(Common.ObjectToCObject)))
                {
                    this.plcConnection.ResetLastError();
                    DataAccessService.DataAccessServiceWriteVariables(
                        this.plcConnection.PlcIntPtr,
                        this.dataAccessServicePtr,
                        names.ObjectIntPtr,
                        cValues.ObjectIntPtr);
                    this.plcConnection.CheckAndThrowError();
                }
            }
        }

        /// <summary>
        /// Creates a subscription for the given variables.
        /// </summary>
        /// <param name="variableNames">Names of the variables</param>
        /// <returns>The subscription</returns>
        public Subscription CreateSubscription(IList<string> variableNames)
        {
            Common.CheckPlciNotNull(this.plcConnection);
            lock (this.plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(
                    this.dataAccessServicePtr,
                    "DataAccessService");
                using (CArray<string> names = new CArray<string>(variableNames))
                {
                    this.plcConnection.ResetLastError();
                    IntPtr result = DataAccessService.DataAccessServiceCreateSubscription(
                        this.plcConnection.PlcIntPtr,
                        this.dataAccessServicePtr,
                        names.ObjectIntPtr);
                    this.plcConnection.CheckAndThrowError();
                    return new Subscription(result);
                }
            }
        }

        /// <summary>
        /// Gets the current values of the variables of a subscription.
        /// </summary>
        /// <param name="subscriptionHandle">The subscription</param>
        /// <returns>The values, in the order of the subscribed names</returns>
        public IList<object> GetResponse(Subscription subscriptionHandle)
        {
            Common.CheckPlciNotNull(this.plcConnection);
            lock (this.plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(
                    this.dataAccessServicePtr,
                    "DataAccessService");
                using (CArray<CObject> values = new CArray<CObject>())
                {
                    this.plcConnection.ResetLastError();
                    DataAccessService.DataAccessServiceGetResponse(
                        this.plcConnection.PlcIntPtr,
                        this.dataAccessServicePtr,
                        subscriptionHandle.SubscriptionIntPtr,
                        values.ObjectIntPtr);
                    this.plcConnection.CheckAndThrowError();
                    return Common.CObjectsToObjects(values);
                }
            }
        }

        /// <summary>
        /// Destroys a subscription and disposes it.
        /// </summary>
        /// <param name="subscriptionHandle">The subscription</param>
        public void DestroySubscription(Subscription subscriptionHandle)
        {
            Common.CheckPlciNotNull(this.plcConnection);
            lock (this.plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(
                    this.dataAccessServicePtr,
                    "DataAccessService");
                this.plcConnection.ResetLastError();
                DataAccessService.DataAccessServiceDestroySubscription(
                    this.plcConnection.PlcIntPtr,
                    this.dataAccessServicePtr,
                    subscriptionHandle.SubscriptionIntPtr);
                this.plcConnection.CheckAndThrowError();
                subscriptionHandle.Dispose();
            }
        }

        #endregion

        #region IDisposable Methoden

        /// <summary>
        /// Frees the native DataAccessService
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the native DataAccessService
        /// </summary>
        /// <param name="disposing">whether this method is called by Dispose rather than the destructor</param>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (this.dataAccessServicePtr != IntPtr.Zero)
            {
                DataAccessService.DataAccessServiceDelete(this.dataAccessServicePtr);
                this.dataAccessServicePtr = IntPtr.Zero;
            }

            this.disposed = true;
        }

        #endregion
    }
}
