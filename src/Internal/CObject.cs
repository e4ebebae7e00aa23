using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Globalization;
using RenbeTo.PlciDotNet.Exception;

namespace RenbeTo.PlciDotNet.Internal
{
    /// <summary>
    /// CObject-Wrapper class
    /// </summary>
    public class CObject : IDisposable
    {
        #region CObject - Import

        /// <summary>
        /// CObjectCreateInstance - Import function
        /// </summary>
        /// <returns>new InstancePointer</returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectCreateInstance();

        /// <summary>
        /// CObjectDisposeInstance - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectDisposeInstance(IntPtr objPtr);

        /// <summary>
        /// CObjectIsElementary - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CObjectIsElementary(IntPtr objPtr);

        /// <summary>
        /// CObjectIsString - Import Function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CObjectIsString(IntPtr objPtr);

        /// <summary>
        /// CObjectIsValueType - Import Function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CObjectIsValueType(IntPtr objPtr);

        /// <summary>
        /// CObjectIsArray - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CObjectIsArray(IntPtr objPtr);

        /// <summary>
        /// CObjectIsElementaryArray - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CObjectIsElementaryArray(IntPtr objPtr);

        /// <summary>
        /// CObjectIsStringArray - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CObjectIsStringArray(IntPtr objPtr);

        /// <summary>
        /// CObjectIsStringPtrArray - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CObjectIsStringPtrArray(IntPtr objPtr);

        /// <summary>
        /// CObjectGetType - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern int CObjectGetType(IntPtr objPtr);

        /// <summary>
        /// CObjectGetArrayType - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern int CObjectGetArrayType(IntPtr objPtr);

        /// <summary>
        /// CObjectSetValueBool - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectSetValueBool(IntPtr objPtr, bool value);

        /// <summary>
        /// CObjectSetValueChar - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        [DllImport(Plci.NativeDllPath,CharSet=CharSet.Auto)]
        private static extern void CObjectSetValueChar(IntPtr objPtr, char value);

        /// <summary>
        /// CObjectSetValueByte - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectSetValueByte(IntPtr objPtr, byte value);

        /// <summary>
        /// CObjectSetValueInt8 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectSetValueInt8(IntPtr objPtr, sbyte value);

        /// <summary>
        /// CObjectSetValueInt16 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectSetValueInt16(IntPtr objPtr, short value);

        /// <summary>
        /// CObjectSetValueUInt16 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectSetValueUInt16(IntPtr objPtr, ushort value);

        /// <summary>
        /// CObjectSetValueInt32 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectSetValueInt32(IntPtr objPtr, int value);

        /// <summary>
        /// CObjectSetValueUInt32 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectSetValueUInt32(IntPtr objPtr, uint value);

        /// <summary>
        /// CObjectSetValueInt64 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectSetValueInt64(IntPtr objPtr, long value);

        /// <summary>
        /// CObjectSetValueUInt64 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectSetValueUInt64(IntPtr objPtr, ulong value);

        /// <summary>
        /// CObjectSetValueFloat - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectSetValueFloat(IntPtr objPtr, float value);
        
        /// <summary>
        /// CObjectSetValueDouble - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectSetValueDouble(IntPtr objPtr, double value);
        
        /// <summary>
        /// CObjectSetByteString - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        /// <param name="length"></param>
        /// <param name="encodingType"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectSetByteString(IntPtr objPtr, byte[] value, Int32 length, int encodingType);

        /// <summary>
        /// CObjectSetString - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectSetString(IntPtr objPtr, [MarshalAs(UnmanagedType.LPWStr)] string value);

        /// <summary>
        /// CObjectGetValueBool - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CObjectGetValueBool(IntPtr objPtr);

        /// <summary>
        /// CObjectGetValueChar - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath,CharSet = CharSet.Auto)]
        private static extern char CObjectGetValueChar(IntPtr objPtr);

        /// <summary>
        /// CObjectGetValueByte - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern byte CObjectGetValueByte(IntPtr objPtr);

        /// <summary>
        /// CObjectGetValueInt8 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern sbyte CObjectGetValueInt8(IntPtr objPtr);

        /// <summary>
        /// CObjectGetValueInt16 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern short CObjectGetValueInt16(IntPtr objPtr);

        /// <summary>
        /// CObjectGetValueUInt16 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern ushort CObjectGetValueUInt16(IntPtr objPtr);

        /// <summary>
        /// CObjectGetValueInt32 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern int CObjectGetValueInt32(IntPtr objPtr);

        /// <summary>
        /// CObjectGetValueUInt32 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern uint CObjectGetValueUInt32(IntPtr objPtr);

        /// <summary>
        /// CObjectGetValueInt64 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectGetValueInt64(IntPtr objPtr, ref long value);

        /// <summary>
        /// CObjectGetValueUInt64 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectGetValueUInt64(IntPtr objPtr, ref ulong value);

        /// <summary>
        /// CObjectGetValueFloat - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectGetValueFloat(IntPtr objPtr, ref float value);

        /// <summary>
        /// CObjectGetValueDouble - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectGetValueDouble(IntPtr objPtr, ref double value);

        /// <summary>
        /// CObjectGetByteString - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        /// <param name="length"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectGetByteString(IntPtr objPtr, out IntPtr value, out int length);

        /// <summary>
        /// CObjectGetString - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="value"></param>
        [DllImport(Plci.NativeDllPath)]
        private static extern void CObjectGetString(IntPtr objPtr, out IntPtr value);

        /// <summary>
        /// CObjectGetEncoding - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern int CObjectGetEncoding(IntPtr objPtr);

        /// <summary>
        /// CObjectGetArrayLength - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern int CObjectGetArrayLength(IntPtr objPtr);

        /// <summary>
        /// CObjectGetArrayBool - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectGetArrayBool(IntPtr objPtr);

        /// <summary>
        /// CObjectGetArrayByte - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectGetArrayByte(IntPtr objPtr);

        /// <summary>
        /// CObjectGetArrayInt8 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectGetArrayInt8(IntPtr objPtr);

        /// <summary>
        /// CObjectGetArrayInt16 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectGetArrayInt16(IntPtr objPtr);

        /// <summary>
        /// CObjectGetArrayUInt16 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectGetArrayUInt16(IntPtr objPtr);

        /// <summary>
        /// CObjectGetArrayInt32 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectGetArrayInt32(IntPtr objPtr);

        /// <summary>
        /// CObjectGetArrayUInt32 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectGetArrayUInt32(IntPtr objPtr);

        /// <summary>
        /// CObjectGetArrayInt64 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectGetArrayInt64(IntPtr objPtr);

        /// <summary>
        /// CObjectGetArrayUInt64 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectGetArrayUInt64(IntPtr objPtr);

        /// <summary>
        /// CObjectGetArrayFloat - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectGetArrayFloat(IntPtr objPtr);

        /// <summary>
        /// CObjectGetArrayDouble - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectGetArrayDouble(IntPtr objPtr);

        /// <summary>
        /// CObjectGetArrayString - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectGetArrayString(IntPtr objPtr);

        /// <summary>
        /// CObjectGetArrayCObject - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectGetArrayCObject(IntPtr objPtr);

        /// <summary>
        /// CObjectSetArrayBool - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectSetArrayBool(IntPtr objPtr, IntPtr data);

        /// <summary>
        /// CObjectSetArrayChar - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath,CharSet = CharSet.Auto)]
        private static extern IntPtr CObjectSetArrayChar(IntPtr objPtr, IntPtr data);

        /// <summary>
        /// CObjectSetArrayByte - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectSetArrayByte(IntPtr objPtr, IntPtr data);

        /// <summary>
        /// CObjectSetArrayInt8 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectSetArrayInt8(IntPtr objPtr, IntPtr data);

        /// <summary>
        /// CObjectSetArrayInt16 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectSetArrayInt16(IntPtr objPtr, IntPtr data);

        /// <summary>
        /// CObjectSetArrayUInt16 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectSetArrayUInt16(IntPtr objPtr, IntPtr data);

        /// <summary>
        /// CObjectSetArrayInt32 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectSetArrayInt32(IntPtr objPtr, IntPtr data);

        /// <summary>
        /// CObjectSetArrayUInt32 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectSetArrayUInt32(IntPtr objPtr, IntPtr data);

        /// <summary>
        /// CObjectSetArrayInt64 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectSetArrayInt64(IntPtr objPtr, IntPtr data);

        /// <summary>
        /// CObjectSetArrayUInt64 - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectSetArrayUInt64(IntPtr objPtr, IntPtr data);

        /// <summary>
        /// CObjectSetArrayFloat - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectSetArrayFloat(IntPtr objPtr, IntPtr data);

        /// <summary>
        /// CObjectSetArrayDouble - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectSetArrayDouble(IntPtr objPtr, IntPtr data);

        /// <summary>
        /// CObjectSetArrayString - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectSetArrayString(IntPtr objPtr, IntPtr data);

        /// <summary>
        /// CObjectSetArrayCObject - Import function
        /// </summary>
        /// <param name="objPtr"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CObjectSetArrayCObject(IntPtr objPtr, IntPtr data);

        #endregion
        
        #region Instance of CObject

        /// <summary>
        /// Zero means there is no native instance. Every member that starts with the pointer check
        /// relies on this.
        /// </summary>
        private IntPtr objectIntPtr = IntPtr.Zero;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Constructor of the CObject wrapper class
        /// </summary>
        public CObject()
        {
            // The new native instance is owned by this wrapper and is released on Dispose, by the
            // finalizer, or when another pointer is assigned while ownership still holds.
            ObjectIntPtr = CObjectCreateInstance();
        }

        /// <summary>
        /// Constructor of the CObject wrapper class
        /// </summary>
        /// <param name="cObjectPtr">CObject pointer</param>
        public CObject(IntPtr cObjectPtr)
        {
            // objectIntPtr is still zero at this point, so the setter releases nothing and only
            // stores the pointer.
            ObjectIntPtr = cObjectPtr;
            // Marks the wrapped pointer as borrowed, so this wrapper never passes it to
            // CObjectDisposeInstance.
            tempIntPtr = true;
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Destructor of the CObject wrapper class
        /// </summary>
        ~CObject()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Pointer of the instance of CObject
        /// </summary>
        public IntPtr ObjectIntPtr
        {
            get { return objectIntPtr; }
            set
            {
                // Releases the current native instance only if it is non-zero and owned by this
                // wrapper, then stores the new pointer. Never assign the pointer this wrapper
                // already owns back to this property: it is released first and then kept as a
                // dangling value. The setter never clears tempIntPtr, so once a pointer has been
                // marked temporary, later pointers assigned here are never released by this
                // wrapper either.
                if (ObjectIntPtr != IntPtr.Zero && !tempIntPtr)
                {
                    CObjectDisposeInstance(ObjectIntPtr);
                    objectIntPtr = value;
                }
                else
                {
                    objectIntPtr = value;
                }
            }
        }
        

        /// <summary>
        /// True while the stored pointer is borrowed. It starts false, and no shown code sets it
        /// back once it is true.
        /// </summary>
        private bool tempIntPtr=false;
        /// <summary>
        /// Set once by Dispose(bool), so later calls return at once.
        /// </summary>
        private bool disposed = false;

        #endregion

        /// <summary>
        /// Sets a new temporary CObjectPtr, which will not be disposed by this instance
        /// </summary>
        /// <param name="pointer">temporary CObjectPtr</param>
        public void SetTempObjectIntPtr(IntPtr pointer)
        {
            // Order matters: the assignment runs while tempIntPtr still has its old value, so a
            // previously owned instance is released here. If the flag were set first, that owned
            // instance would be left without an owner.
            ObjectIntPtr = pointer;
            // From now on neither later assignments nor Dispose release the pointer; the caller
            // that supplied it keeps ownership.
            tempIntPtr = true;
        }

        #region IsX-Methods

        /// <summary>
        /// Is the CObject elementary type?
        /// </summary>
        /// <returns>true, if it's elementary</returns>
        public bool IsElementary()
        {
            Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CObject");
            return CObjectIsElementary(ObjectIntPtr);
        }

        /// <summary>
        /// Is the CObject string type?
        /// </summary>
        /// <returns>true, if it's string</returns>
        public bool IsString()
        {
            Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CObject");
            return CObjectIsString(ObjectIntPtr);
        }

        /// <summary>
        /// Is the CObject value type?
        /// </summary>
        /// <returns>true, if it's value type</returns>
        public bool IsValueType()
        {
            Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CObject");
            return CObjectIsValueType(ObjectIntPtr);
        }

        /// <summary>
        /// Is the CObject an array?
        /// </summary>
        /// <returns>true, if it's an array</returns>
        public bool IsArray()
        {
            Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CObject");
            return CObjectIsArray(ObjectIntPtr);
        }

        /// <summary>
        /// Is the CObject an elementary array?
        /// </summary>
        /// <returns>true, if it's an elementary array</returns>
        public bool IsElementaryArray()
        {
            Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CObject");
            return CObjectIsElementaryArray(ObjectIntPtr);
        }

        /// <summary>
        /// Is the CObject a std-string-array?
        /// </summary>
        /// <returns>true, if it's a std-string-array (PLCPRG_IEC_VAR_INSTANCE_SYMBOL_LIST)</returns>
        public bool IsStringArray()
        {
            Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CObject");
            return CObjectIsStringArray(ObjectIntPtr);
        }

        /// <summary>
        /// Is the CObject a array of string-type?
        /// </summary>
        /// <returns>true, if it's a array of string-type</returns>
        public bool IsStringPtrArray()
        {
            Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CObject");
            return CObjectIsStringPtrArray(ObjectIntPtr);
        }

        #endregion

        #region Metadata methods

        /// <summary>
        /// Get the type of the value, that is defined in CObject
        /// </summary>
        /// <returns>One of the metaelementtype-values</returns>
        public MetaElementType GetMetaElementType()
        {
            Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CObject");
            // A plain cast: a number the enum does not declare passes through unchecked.
            return (MetaElementType)CObjectGetType(ObjectIntPtr);
        }

        /// <summary>
        /// Get the type of the array
        /// </summary>
        /// <returns>One of the metaelementtype-values</returns>
        public MetaElementType GetMetaElementArrayType()
        {
            Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CObject");
            // A plain cast as well: a number the enum does not declare passes through unchecked.
            return (MetaElementType)CObjectGetArrayType(ObjectIntPtr);
        }

        #endregion

        #region GetValue methods

        /// <summary>
        /// Get the value
        /// </summary>
        /// <typeparam name="T">Value-type</typeparam>
        /// <returns>Value</returns>
        public T GetValue<T>()
        {
            Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CObject");

            object retVal = null;
           
            // Dispatch is by the simple type name only. Nullable types such as int? have the name
            // "Nullable`1", and enums have their own name, so both fall through to the default
            // case.
            switch (typeof (T).Name)
            {
                case "Boolean":
                    retVal = CObjectGetValueBool(ObjectIntPtr);
                    break;
                case "Char":
                    retVal = CObjectGetValueChar(ObjectIntPtr);
                    break;
                case "Byte":
                    retVal = CObjectGetValueByte(ObjectIntPtr);
                    break;
                case "SByte":
                    retVal = CObjectGetValueInt8(ObjectIntPtr);
                    break;
                case "Int16":
                    retVal = CObjectGetValueInt16(ObjectIntPtr);
                    break;
                case "UInt16":
                    retVal = CObjectGetValueUInt16(ObjectIntPtr);
                    break;
                case "Int32":
                    retVal = CObjectGetValueInt32(ObjectIntPtr);
                    break;
                case "UInt32":
                    retVal = CObjectGetValueUInt32(ObjectIntPtr);
                    break;
                case "Int64":
                    // The native call writes the result through the reference. The zero start
                    // value is what is returned if the call does not write it.
                    var int64Value = 0L;
                    CObjectGetValueInt64(ObjectIntPtr, ref int64Value);
                    retVal = int64Value;
                    break;
                case "UInt64":
                    var uint64Value = 0UL;
                    CObjectGetValueUInt64(ObjectIntPtr, ref uint64Value);
                    retVal = uint64Value;
                    break;
                case "Single":
                    var singleValue = 0F;
                    CObjectGetValueFloat(ObjectIntPtr, ref singleValue);
                    retVal = singleValue;
                    break;
                case "Double":
                    var doubleValue = 0.0;
                    CObjectGetValueDouble(ObjectIntPtr, ref doubleValue);
                    retVal = doubleValue;
                    break;
                case "String":
                    // The encoding is read first because it decides which native getter returns
                    // the text.
                    var encoding = GetEncoding();
                    // UTF-16 values come back as a null-terminated wide string. Every other
                    // encoding comes back as a byte buffer with an explicit length.
                    if (encoding == EncodingType.Utf16)
                    {
                        IntPtr iptr;
                        CObjectGetString(ObjectIntPtr, out iptr);
                        // PtrToStringUni reads up to the first null character. For a zero pointer
                        // it returns null, which FormatStringEnd and the final conversion pass on
                        // as null.
                        retVal = FormatStringEnd(Marshal.PtrToStringUni(iptr));
                    }
                    else
                    {
                        IntPtr iptr;
                        int length;
                        // The native side supplies both the buffer pointer and its length in
                        // bytes, so the text does not have to be null-terminated.
                        CObjectGetByteString(ObjectIntPtr, out iptr, out length);
                        retVal = FormatStringEnd(GetString(iptr, length, encoding));
                    }
                    break;
                case "CObject":
                    // The new wrapper shares this instance's pointer and is marked as borrowed, so
                    // disposing it never releases the native object. It is only usable while the
                    // native object is still alive under its owner.
                    retVal = new CObject(ObjectIntPtr);
                    break;
                default:
                    break;
            }
            // Every handled case already boxes a value of type T, so the conversion returns it
            // unchanged and the invariant format has no effect. In the default case retVal is
            // still null: for a value-type T this throws InvalidCastException, and for a reference
            // type it returns null. CObject does not implement IConvertible, but it still passes
            // because the value already has the requested type.
            return (T)Convert.ChangeType(retVal, typeof(T), NumberFormatInfo.InvariantInfo);
        }

 
      

        #region GetEncoding method
        /// <summary>
        /// Get the encoding of the value
        /// </summary>
        /// <returns>Encoding</returns>
        public EncodingType GetEncoding()
        {
            Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CObject");
            var encoding = CObjectGetEncoding(ObjectIntPtr);
            // The native number is parsed through its decimal text. A number that is not declared
            // in EncodingType still parses and yields an undeclared enum value instead of
            // throwing.
            return (EncodingType) Enum.Parse(typeof (EncodingType),encoding.ToString(CultureInfo.InvariantCulture));
        }

        #endregion

        #region Helper methods for GetString

        private string GetString(IntPtr ptr, int length, EncodingType encoding)
        {
            var text = string.Empty;
            // A zero pointer or a length of zero or less yields an empty string, never null.
            if (ptr != IntPtr.Zero && length > 0)
            {
                // Exactly length bytes are copied from native memory. The pointer must cover at
                // least that many bytes.
                var destination = new byte[length];
                Marshal.Copy(ptr, destination, 0, length);
                if (encoding == EncodingType.Utf8)
                {
                    text = System.Text.Encoding.UTF8.GetString(destination, 0, length);
                                  }
                else
                {
                    text = System.Text.Encoding.UTF8.GetString(destination, 0, length);
                }
            }

            return text;
        }

        private string FormatStringEnd(string data)
        {
            // Byte strings are read for their full length and may carry padding nulls, so the text
            // is cut at the first '\0'. For example, "AB\0\0" becomes "AB", and "\0X" becomes an
            // empty string. Null and empty input are returned unchanged.
            if (!string.IsNullOrEmpty(data) && data.Contains("\0"))
            {
                return data.Substring(0, data.IndexOf('\0'));
            }
            return data;
        }
        #endregion
        #endregion

        #region SetValue methods

        /// <summary>
        /// Set the value
        /// </summary>
        /// <param name="value">Value (typed as object)</param>
        public void SetValue(object value)
        {
            // Strings passed without an encoding are stored as UTF-8.
            SetValue(value, EncodingType.Utf8);
        }

        /// <summary>
        /// Set the value
        /// </summary>
        /// <param name="value">Value (typed as object)</param>
        /// <param name="encoding">Encoding to use when setting the string type</param>
        public void SetValue(object value, EncodingType encoding)
        {
            Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CObject");
            // Null is rejected with the recoverable exception type, while an unsupported type
            // throws a plain PlciException.
            if (value == null)
            {
                throw new RecoverablePlciException("The parameter value was null!");
            }
            // The switch uses the runtime type name of the boxed value. A boxed enum carries its
            // enum name, so it is rejected by the default case and never stored as its underlying
            // integer.
            switch (value.GetType().Name)
            {
                case "Boolean":
                    {
                        var boolValue = (bool)value;
                        CObjectSetValueBool(ObjectIntPtr, boolValue);
                        break;
                    }
                case "Char":
                    {
                        var charValue = (char)value;
                        CObjectSetValueChar(ObjectIntPtr, charValue);
                        break;
                    }
                case "Byte":
                    {
                        var uint8 = (byte)value;
                        CObjectSetValueByte(ObjectIntPtr, uint8);
                        break;
                    }
                case "SByte":
                    {
                        var int8 = (sbyte)value;
                        CObjectSetValueInt8(ObjectIntPtr, int8);
                        break;
                    }
                case "Int16":
                    {
                        var int16 = (Int16)value;
                        CObjectSetValueInt16(ObjectIntPtr, int16);
                        break;
                    }
                case "UInt16":
                    {
                        var uInt16 = (UInt16)value;
                        CObjectSetValueUInt16(ObjectIntPtr, uInt16);
                        break;
                    }
                case "Int32":
                    {
                        var int32 = (Int32)value;
                        CObjectSetValueInt32(ObjectIntPtr, int32);
                        break;
                    }
                case "UInt32":
                    {
                        var uInt32 = (UInt32)value;
                        CObjectSetValueUInt32(ObjectIntPtr, uInt32);
                        break;
                    }
                case "Int64":
                    {
                        var int64 = (Int64)value;
                        CObjectSetValueInt64(ObjectIntPtr, int64);
                        break;
                    }
                case "UInt64":
                    {
                        var uInt64 = (UInt64)value;
                        CObjectSetValueUInt64(ObjectIntPtr, uInt64);
                        break;
                    }
                case "Single":
                    {
                        var float32 = (float)value;
                        CObjectSetValueFloat(ObjectIntPtr, float32);
                        break;
                    }
                case "Double":
                    {
                        var float64 = (double)value;
                        CObjectSetValueDouble(ObjectIntPtr, float64);
                        break;
                    }
                case "String":
                    {
                        var stringValue = (string)value;
                        // The cast to string makes overload resolution pick the private
                        // SetValue(string, EncodingType). Passing the object instead would call
                        // this method again and recurse without end.
                        SetValue(stringValue, encoding);
                        break;
                    }
                // These cases match a CObject, or a value whose runtime type name is exactly
                // "Object".
                case "CObject":
                case "Object":
                    {
                        // If the conversion yields null, this object is left unchanged.
                        var co = Common.ObjectToCObject(value);
                        if (co != null)
                        {
                            // The converted object's pointer is adopted as a borrowed pointer. Any
                            // instance this wrapper owned until now is released first, and from
                            // then on this wrapper no longer owns anything.
                            SetTempObjectIntPtr(co.ObjectIntPtr);
                        }
                        break;
                    }
                default:
                    {
                        // Reached for every runtime type name not listed above.
                        throw new PlciException(String.Format("Type \"{0}\" is not supported.", value.GetType().Name));
                    }
            }
        }

        private void SetValue(string value, EncodingType encoding)
        {
            Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CObject");
           

            // UTF-16 strings are marshalled as a null-terminated wide string. Every other encoding
            // is sent as a byte buffer with an explicit length and no terminator.
            if (encoding==EncodingType.Utf16)
            {
                CObjectSetString(ObjectIntPtr, value);
            }
            else if (encoding==EncodingType.Utf8)
            {
                // The length is in bytes, not characters: "Ab" gives 2 bytes, and "ä" alone also
                // gives 2 bytes. The encoding number is passed so the native side can tag the
                // value with it.
                var bytedata = System.Text.Encoding.UTF8.GetBytes(value);
                CObjectSetByteString(ObjectIntPtr, bytedata, bytedata.Length, (int)encoding);
            }
            else
            {
                // The bytes are produced with UTF-8 here as well, and the requested encoding
                // number is passed to the native side unchanged.
                var bytedata = System.Text.Encoding.UTF8.GetBytes(value);
                CObjectSetByteString(ObjectIntPtr, bytedata, bytedata.Length, (int)encoding);
            }
        }

        #endregion

        #region ArrayLength method

        /// <summary>
        /// Returns the length of the underlying array
        /// </summary>
        /// <returns>length</returns>
        public int GetArrayLength()
        {
            // No pointer check runs here. The pointer is passed to the native call as it is, even
            // when it is zero.
            return CObjectGetArrayLength(ObjectIntPtr);
        }

        #endregion

        #region SetArrayValue methods
        /// <summary>
        /// Set the underlying array.<br></br>
        /// Use metaelementtype methods to get type of the array
        /// </summary>
        /// <param name="data">List of data</param>
        public void SetArray(object data)
        {
            // Strings in the data are handled with UTF-8 when no encoding is given.
            SetArray(data, EncodingType.Utf8);
        }

        internal void SetArray(object data, EncodingType encoding)
        {
            Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CObject");
            // A null argument is rejected before any type inspection.
            if (data == null)
            {
                throw new RecoverablePlciException("There is no valid data have been found.");
            }

         string arraytype;
         
            //if array of any
            if (data.GetType().IsArray)
            {
                // Only the direct element type is used. A jagged array such as int[][] gives
                // "Int32[]", which is not supported.
                arraytype = data.GetType().GetElementType().Name;
            }
            else if (data is IList)
            {
                // For a list, the element type is taken from its "Item" indexer. A non-generic
                // IList such as ArrayList has an Item of type Object, so it ends in the default
                // case and throws.
                arraytype = data.GetType().GetProperty("Item").PropertyType.Name;
            }
            else
            {
                // Anything that is neither an array nor an IList is rejected before the switch.
                throw new PlciException(String.Format("Type \"{0}\" is not supported.", data.GetType().Name));
            }
            
            // Each case copies the data into a native array of the matching element type and hands
            // that native array's pointer to this object.
            switch (arraytype)
            {
                case "Boolean":
                    {
                       
                        // The element type named in the case selects the native setter, so the
                        // copied data and the native array type always match.
                        var cArray = Common.GenericListToCArray<Boolean>(data);
                        CObjectSetArrayBool(ObjectIntPtr, cArray.ObjectIntPtr);
                        break;
                    }
                case "Char":
                    {
                        var cArray = Common.GenericListToCArray<char>(data);
                        CObjectSetArrayChar(ObjectIntPtr, cArray.ObjectIntPtr);
                        break;
                    }
                case "Byte":
                    {
                        var cArray = Common.GenericListToCArray<Byte>(data);
                        CObjectSetArrayByte(ObjectIntPtr, cArray.ObjectIntPtr);
                        break;
                    }
                case "SByte":
                    {
                        var cArray = Common.GenericListToCArray<sbyte>(data);
                        CObjectSetArrayInt8(ObjectIntPtr, cArray.ObjectIntPtr);
                        break;
                    }
                case "Int16":
                    {
                        var cArray = Common.GenericListToCArray<Int16>(data);
                        CObjectSetArrayInt16(ObjectIntPtr, cArray.ObjectIntPtr);
                        break;
                    }
                case "UInt16":
                    {
                        var cArray = Common.GenericListToCArray<UInt16>(data);
                        CObjectSetArrayUInt16(ObjectIntPtr, cArray.ObjectIntPtr);
                        break;
                    }
                case "Int32":
                    {
                        var cArray = Common.GenericListToCArray<Int32>(data);
                        CObjectSetArrayInt32(ObjectIntPtr, cArray.ObjectIntPtr);
                        break;
                    }
                case "UInt32":
                    {
                        var cArray = Common.GenericListToCArray<UInt32>(data);
                        CObjectSetArrayUInt32(ObjectIntPtr, cArray.ObjectIntPtr);
                        break;
                    }
                case "Int64":
                    {
                        var cArray = Common.GenericListToCArray<Int64>(data);
                        CObjectSetArrayInt64(ObjectIntPtr, cArray.ObjectIntPtr);
                        break;
                    }
                case "UInt64":
                    {
                        var cArray = Common.GenericListToCArray<UInt64>(data);
                        CObjectSetArrayUInt64(ObjectIntPtr, cArray.ObjectIntPtr);
                        break;
                    }
                case "Single":
                    {
                        var cArray = Common.GenericListToCArray<float>(data);
                        CObjectSetArrayFloat(ObjectIntPtr, cArray.ObjectIntPtr);
                        break;
                    }
                case "Double":
                    {
                        var cArray = Common.GenericListToCArray<double>(data);
                        CObjectSetArrayDouble(ObjectIntPtr, cArray.ObjectIntPtr);
                        break;
                    }
                case "String":
                    {
                        var cArray = Common.GenericListToCArray<string>(data);
                        CObjectSetArrayString(ObjectIntPtr, cArray.ObjectIntPtr);
                        break;
                    }
                case "CObject":
                    {
                        var cArray = Common.GenericListToCArray<CObject>(data);
                        CObjectSetArrayCObject(ObjectIntPtr, cArray.ObjectIntPtr);
                        break;
                    }
                default:
                    {
                        // Reached for element type names outside the supported list, such as
                        // Object or array types.
                        throw new PlciException(String.Format("Type \"{0}\" is not supported.", arraytype));
                    }
            }
        }

        #endregion

        #region GetArrayValue methods
        /// <summary>
        /// Get the underlying array
        /// </summary>
        /// <typeparam name="T">Type of the array</typeparam>
        /// <returns>List of data - or Null if there are errors</returns>
        public IList<T> GetArray<T>()
        {
            Common.ThrowExceptionIfPointerZero(ObjectIntPtr, "CObject");
          
            IntPtr arrayPtr;

            // Only these element names are accepted. Any other T, including Char, reaches the
            // default case and throws PlciException.
            switch (typeof(T).Name)
            {
                case "Boolean":
                    {
                        arrayPtr = CObjectGetArrayBool(ObjectIntPtr);
                        break;
                    }
                case "Byte":
                    {
                        arrayPtr = CObjectGetArrayByte(ObjectIntPtr);
                        break;
                    }
                case "SByte":
                    {
                        arrayPtr = CObjectGetArrayInt8(ObjectIntPtr);
                            break;
                    }
                case "Int16":
                    {
                        arrayPtr = CObjectGetArrayInt16(ObjectIntPtr);
                            break;
                    }
                case "UInt16":
                    {
                        arrayPtr = CObjectGetArrayUInt16(ObjectIntPtr);
                            break;
                    }
                case "Int32":
                    {
                        arrayPtr = CObjectGetArrayInt32(ObjectIntPtr);
                            break;
                    }
                case "UInt32":
                    {
                        arrayPtr = CObjectGetArrayUInt32(ObjectIntPtr);
                            break;
                    }
                case "Int64":
                    {
                        arrayPtr = CObjectGetArrayInt64(ObjectIntPtr);
                            break;
                    }
                case "UInt64":
                    {
                        arrayPtr = CObjectGetArrayUInt64(ObjectIntPtr);
                            break;
                    }
                case "Single":
                    {
                        arrayPtr = CObjectGetArrayFloat(ObjectIntPtr);
                            break;
                    }
                case "Double":
                    {
                        arrayPtr = CObjectGetArrayDouble(ObjectIntPtr);
                            break;
                    }
                case "String":
                    {
                        arrayPtr = CObjectGetArrayString(ObjectIntPtr);
                            break;
                    }
                case "CObject":
                    {
                        arrayPtr = CObjectGetArrayCObject(ObjectIntPtr);
                            break;
                    }
                default:
                    {
                        // Unsupported element types fail here, before any native call is made.
                        throw new PlciException(String.Format("Type \"{0}\" is not supported.", typeof(T).Name));
                    }
            }
           
                // The native array pointer returned for T is wrapped and then copied into a
                // managed list.
                CArray<T> arr = new CArray<T>(arrayPtr, true);
                return arr.CArrayToIList();
        }
        #endregion

        #region Override methods
        /// <summary>
        /// Get string representation of the CObject
        /// </summary>
        /// <returns>String</returns>
        public override string ToString()
        {
            // The text is the name of the value's element type. After Dispose the pointer is zero,
            // so this call goes through the pointer check in GetMetaElementType.
            return GetMetaElementType().ToString();
        }
        #endregion

        #region Dispose methods

        /// <summary>
        /// disposes the instance
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer has nothing left to do, so it is taken off
            // the finalization queue.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposes the instance
        /// </summary>
        /// <param name="disposing">disposing</param>
        protected virtual void Dispose(bool disposing)
        {
            // Guards against a second release when Dispose is called more than once, or when the
            // finalizer runs after an explicit Dispose that did not suppress it.
            if (disposed)
            {
                return;
            }
            
            // Goes through the property setter, so the native instance is released only when this
            // wrapper owns it; a borrowed pointer is just cleared. Afterwards the pointer is zero,
            // so every member that starts with the pointer check sees a zero pointer.
            ObjectIntPtr = IntPtr.Zero;
            disposed = true;
        }
        #endregion
    }
}
