namespace RenbeTo.PlciDotNet
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    using RenbeTo.PlciDotNet.Internal;

    /// <summary>
    /// This class represents the DeviceAttributeService of the PLC. It reads and writes the
    /// device attributes by their codes; the single-attribute calls go through the list calls.
    /// </summary>
    public class DeviceAttributeService : IService, IDeviceAttributeService
    {
        #region NativeMethods

        /// <summary>
        /// Creates a new DeviceAttributeService on the PLC.
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">The new native DeviceAttributeService</param>
        /// <returns>True if a valid DeviceAttributeService was created</returns>
        [DllImport(Plci.NativeDllPath, EntryPoint = "DeviceAttributeServiceGetService")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DeviceAttributeServiceGetService(
            IntPtr plcHandle,
            out IntPtr serviceHandle);

        /// <summary>
        /// Deletes the given DeviceAttributeService.
        /// </summary>
        /// <param name="serviceHandle">DeviceAttributeService to delete</param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "DeviceAttributeServiceDelete")]
        private static extern void DeviceAttributeServiceDelete(IntPtr serviceHandle);

        /// <summary>
        /// Reads the values of device attributes.
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">DeviceAttributeService to use</param>
        /// <param name="attributeIds">CArray of the attribute codes (short)</param>
        /// <param name="values">CArray (CObject) the values are added to</param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "DeviceAttributeServiceGetAttributes")]
        private static extern void DeviceAttributeServiceGetAttributes(
            IntPtr plcHandle,
            IntPtr serviceHandle,
            IntPtr attributeIds,
            IntPtr values);

        /// <summary>
        /// Writes the values of device attributes.
        /// </summary>
        /// <param name="plcHandle">Plc.NativePointer</param>
        /// <param name="serviceHandle">DeviceAttributeService to use</param>
        /// <param name="attributeIds">CArray of the attribute codes (short)</param>
        /// <param name="values">CArray of the values (CObject), one for each code</param>
        [DllImport(Plci.NativeDllPath, EntryPoint = "DeviceAttributeServiceSetAttributes")]
        private static extern void DeviceAttributeServiceSetAttributes(
            IntPtr plcHandle,
            IntPtr serviceHandle,
            IntPtr attributeIds,
            IntPtr values);

        #endregion

        #region Member Variables

        /// <summary>
        /// Pointer to the native DeviceAttributeService
        /// </summary>
        private IntPtr deviceAttributeServicePtr = IntPtr.Zero;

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
        /// Constructor of the DeviceAttributeService class, to be used through InitService only
        /// (called by Plci.GetService)
        /// </summary>
        public DeviceAttributeService()
        {
            this.plcConnection = null;
        }

        /// <summary>
        /// Destructor of the DeviceAttributeService class
        /// </summary>
        ~DeviceAttributeService()
        {
            this.Dispose(false);
        }

        #endregion

        #region IService

        /// <summary>
        /// Creates the native DeviceAttributeService after a successful connect of the Plci.
        /// </summary>
        /// <param name="plcHandle">Instance of the Plci class</param>
        /// <returns>True if the DeviceAttributeService was created</returns>
        public bool InitService(Plci plcHandle)
        {
            this.plcConnection = plcHandle;
            if (this.plcConnection.PlcIntPtr == IntPtr.Zero)
            {
                return false;
            }

            return DeviceAttributeService.DeviceAttributeServiceGetService(
                this.plcConnection.PlcIntPtr,
                out this.deviceAttributeServicePtr);
        }

        #endregion

        #region IDeviceAttributeService

        /// <summary>
        /// Returns the value of a device attribute.
        /// </summary>
        /// <param name="attributeId">Code of the device attribute to read</param>
        /// <returns>The value, as the .NET type of its data type</returns>
        public object GetAttribute(StandardDeviceAttribute attributeId)
        {
            return this.GetAttributes(new List<short> { (short)attributeId })[0];
        }

        /// <summary>
        /// Returns the value of a device attribute as T.
        /// </summary>
        /// <typeparam name="T">Type of the value, or an enum of the same underlying type</typeparam>
        /// <param name="attributeId">Code of the device attribute to read</param>
        /// <returns>The value</returns>
        public T GetAttribute<T>(StandardDeviceAttribute attributeId)
        {
            return (T)this.GetAttribute(attributeId);
        }

        /// <summary>
        /// Returns the values of device attributes.
        /// </summary>
        /// <param name="attributes">Codes of the device attributes to read</param>
        /// <returns>The values, in the order of the codes</returns>
        public IList<object> GetAttributes(IList<short> attributes)
        {
            Common.CheckPlciNotNull(this.plcConnection);
            lock (this.plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(
                    this.deviceAttributeServicePtr,
                    "DeviceAttributeService");
                using (CArray<short> codes = new CArray<short>(attributes))
                using (CArray<CObject> values = new CArray<CObject>())
                {
                    this.plcConnection.ResetLastError();
                    DeviceAttributeService.DeviceAttributeServiceGetAttributes(
                        this.plcConnection.PlcIntPtr,
                        this.deviceAttributeServicePtr,
                        codes.ObjectIntPtr,
                        values.ObjectIntPtr);
                    this.plcConnection.CheckAndThrowError();
                    return Common.CObjectsToObjects(values);
                }
            }
        }

        /// <summary>
        /// Sets the value of a writeable device attribute, a string in the given encoding.
        /// </summary>
        /// <typeparam name="T">Data type of the value to write</typeparam>
        /// <param name="attributeId">Code of the device attribute to write</param>
        /// <param name="value">Value to write</param>
        /// <param name="encoding">Encoding of a string value</param>
        public void SetAttribute<T>(StandardDeviceAttribute attributeId, T value, EncodingType encoding)
        {
            CObject cObject = new CObject();
            cObject.SetValue(value, encoding);
            this.SetAttributes(new List<short> { (short)attributeId }, new List<object> { cObject });
        }

        /// <summary>
        /// Sets the value of a writeable device attribute, a string as UTF-8.
        /// </summary>
        /// <typeparam name="T">Data type of the value to write</typeparam>
        /// <param name="attributeId">Code of the device attribute to write</param>
        /// <param name="value">Value to write</param>
        public void SetAttribute<T>(StandardDeviceAttribute attributeId, T value)
        {
            this.SetAttribute(attributeId, value, EncodingType.Utf8);
        }

        /// <summary>
        /// Sets the values of writeable device attributes.
        /// </summary>
        /// <param name="attributeIds">Codes of the device attributes to write</param>
        /// <param name="values">Values to write, one for each code</param>
        public void SetAttributes(IList<short> attributeIds, IList<object> values)
        {
            Common.CheckPlciNotNull(this.plcConnection);
            lock (this.plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(
                    this.deviceAttributeServicePtr,
                    "DeviceAttributeService");
                using (CArray<short> codes = new CArray<short>(attributeIds))
                using (CArray<CObject> cValues = new CArray<CObject>(values.Select(Common.ObjectToCObject)))
                {
                    this.plcConnection.ResetLastError();
                    DeviceAttributeService.DeviceAttributeServiceSetAttributes(
                        this.plcConnection.PlcIntPtr,
                        this.deviceAttributeServicePtr,
                        codes.ObjectIntPtr,
                        cValues.ObjectIntPtr);
                    this.plcConnection.CheckAndThrowError();
                }
            }
        }

        #endregion

        #region IDisposable Methoden

        /// <summary>
        /// Frees the native DeviceAttributeService
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the native DeviceAttributeService
        /// </summary>
        /// <param name="disposing">whether this method is called by Dispose rather than the destructor</param>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (this.deviceAttributeServicePtr != IntPtr.Zero)
            {
                DeviceAttributeService.DeviceAttributeServiceDelete(this.deviceAttributeServicePtr);
                this.deviceAttributeServicePtr = IntPtr.Zero;
            }

            this.disposed = true;
        }

        #endregion
    }
}
