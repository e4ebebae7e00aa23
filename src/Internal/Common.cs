namespace RenbeTo.PlciDotNet.Internal
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using RenbeTo.PlciDotNet.Exception;

    /// <summary>
    /// Checks and conversions shared by the services and the wrappers of the native types.
    /// </summary>
    internal static class Common
    {
        #region Checks

        /// <summary>
        /// Throws if a service has no connection, that is if it was not created through
        /// Plci.GetService.
        /// </summary>
        /// <param name="plcHandle">Connection of the service.</param>
        internal static void CheckPlciNotNull(Plci plcHandle)
        {
            if (plcHandle == null)
            {
                throw new PlciException("The service has no Plci connection.");
            }
        }

        /// <summary>
        /// Throws if a native pointer is zero.
        /// </summary>
        /// <param name="pointer">Native pointer to check.</param>
        /// <param name="name">Name of the native object, for the message.</param>
        internal static void ThrowExceptionIfPointerZero(IntPtr pointer, string name)
        {
            if (pointer == IntPtr.Zero)
            {
                throw new PlciException(string.Format("The native {0} pointer is zero.", name));
            }
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Creates a native CString holding the text.
        /// </summary>
        /// <param name="value">Text to store.</param>
        /// <returns>The new CString.</returns>
        internal static CString StringToCString(string value)
        {
            CString cString = new CString();
            cString.SetString(value);
            return cString;
        }

        /// <summary>
        /// Creates a CObject holding the value: a list or array as a native array, anything else
        /// as a single value. A CObject is handed on as it is; a bare object holds no value and
        /// gives null.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>The CObject, or null for a bare object.</returns>
        internal static CObject ObjectToCObject(object value)
        {
            if (value is CObject)
            {
                return (CObject)value;
            }

            if (value != null && value.GetType() == typeof(object))
            {
                return null;
            }

            CObject cObject = new CObject();
            if (value is IList)
            {
                cObject.SetArray(value);
            }
            else
            {
                cObject.SetValue(value);
            }

            return cObject;
        }

        /// <summary>
        /// Copies the elements of an array or list into a new native CArray.
        /// </summary>
        /// <typeparam name="T">Element type of the array or list.</typeparam>
        /// <param name="data">Array or list to copy.</param>
        /// <returns>The new CArray.</returns>
        internal static CArray<T> GenericListToCArray<T>(object data)
        {
            return new CArray<T>(((IEnumerable)data).Cast<T>());
        }


        /// <summary>
        /// Gives the values held by CObjects, each as the .NET type of its MetaElementType, an
        /// array as a list of its element type.
        /// </summary>
        /// <param name="values">CObjects to read.</param>
        /// <returns>The values, in order.</returns>
        internal static IList<object> CObjectsToObjects(CArray<CObject> values)
        {
            List<object> result = new List<object>();
            foreach (CObject value in values.CArrayToIList())
            {
                bool isArray = value.IsArray();
                MetaElementType type = isArray ? value.GetMetaElementArrayType() : value.GetMetaElementType();
                MethodInfo getter = typeof(CObject).GetMethod(isArray ? "GetArray" : "GetValue");
                result.Add(getter.MakeGenericMethod(Type.GetType("System." + type)).Invoke(value, null));
            }

            return result;
        }

        #endregion
    }
}
