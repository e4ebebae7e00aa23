namespace RenbeTo.PlciDotNet.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using RenbeTo.PlciDotNet.Exception;

    /// <summary>
    /// Provides extended functionality for working with native CArray in C#.
    /// </summary>
    /// <remarks>
    /// A <see cref="CArray{T}"/> instance is always a native CArray. <br/>
    /// In following code example a raw <see cref="nint"/> of some native data structure
    /// is wrapped to a <see cref="CArray{T}"/>.
    /// <code>
    /// var arrayPtr = GetCArrayPtr(); // received from native resource
    /// var array = new <see cref="CArray{T}"/>(arrayPtr);
    ///
    /// Console.WriteLine("First CArray Element");
    /// Console.WriteLine(array.GetElement(0));
    /// </code>
    /// Constructor with <see cref="System.Collections.IEnumerable"/> as argument:
    /// <code>
    /// var list = new List&lt;int&gt;(new int[] { 42, 12 }); // IList extends IEnumerable
    /// var array = new <see cref="CArray{T}"/>(list);
    /// </code>
    /// Test if element 1 exists and get the element as string:
    /// <code>
    /// if (!array.IsEmpty)
    /// {
    ///     Console.WriteLine("Element 1:");
    ///     Console.WriteLine(array.GetElement(0)); // output: "42"
    /// }
    /// </code>
    /// <b>Conversion</b> of array to .NET collection:
    /// <code>
    /// IList&lt;int&gt; myList = array.CArrayToIList();
    /// </code>
    /// </remarks>
    /// <typeparam name="T">The type of the array elements.</typeparam>
    public class CArray<T> : IDisposable
    {
        private readonly IList<object> myEnumerable;

        /// <summary>
        /// True if instance is just a temporary wrapper around unmanaged
        /// memory and <see cref="ObjectIntPtr"/> should not be freed,
        /// otherwise the instance or is the owner of unmanaged memory
        /// and must free the unmanaged memory.
        /// </summary>
        /// <remarks>
        /// E.g. received from native function.
        /// </remarks>
        private bool tempIntPtr;

        /// <summary>
        /// Pointer to native CArray object.
        /// </summary>
        private nint objectIntPtr;

        /// <summary>
        /// Indicates wheter the instane was disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="CArray{T}"/> class.
        /// </summary>
        public CArray()
        {
            this.myEnumerable = new List<object>();
            // For an element type that is not listed, GetObjectPointer returns IntPtr.Zero. The
            // instance then holds no native array, Size reports 0 and Add returns false.
            this.objectIntPtr = CArray<T>.GetObjectPointer();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CArray{T}"/> class.
        /// </summary>
        /// <param name="array">Initializes the CArray with the elements of this enumerable object.</param>
        public CArray(IEnumerable<T> array)
        {
            this.myEnumerable = new List<object>();
            this.objectIntPtr = CArray<T>.GetObjectPointer();

            // => fill elements into CArray
            foreach (T element in array)
            {
                this.Add(element);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CArray{T}"/> class.
        /// </summary>
        /// <param name="array">Initializes the CArray of string elements with the elements of this enumerable object.</param>
        public CArray(IEnumerable<string> array)
        {
            this.myEnumerable = new List<object>();
            this.objectIntPtr = CArray<T>.GetObjectPointer();

            // => fill elements into CArray
            foreach (string element in array)
            {
                // Each string goes to Add(object), which requires T to be exactly string and
                // throws otherwise.
                this.Add(element);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CArray{T}"/> class.
        /// </summary>
        /// <param name="cArrayPtr">Pointer to a native CArray object.</param>
        /// <param name="ownAndFreeIntPtr">True if this instance is the owner of the pointer
        /// and should free the native CArray on <see cref="Dispose()"/>, otherwise false,
        /// if the instance is just a temporary wrapper around unmanaged memory
        /// and <see cref="ObjectIntPtr"/> should not be freed.</param>
        public CArray(nint cArrayPtr, bool ownAndFreeIntPtr)
        {
            this.myEnumerable = new List<object>();
            this.objectIntPtr = cArrayPtr;
            // The flag stores the reverse of the argument: true means the pointer is borrowed and
            // must not be freed.
            this.tempIntPtr = !ownAndFreeIntPtr;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="CArray{T}"/> class.
        /// </summary>
        ~CArray()
        {
            // Dispose(false) still frees the native array, because the only resource released is
            // native memory and no managed objects are touched.
            this.Dispose(false);
        }

        /// <summary>
        /// Gets a direct reference to the <see cref="nint"/> of this instance.
        /// </summary>
        /// <value><see cref="nint"/> for using it as native output parameter.</value>
        public nint ObjectIntPtr
        {
            get
            {
                return this.objectIntPtr;
            }

            // Assigning a new pointer frees the old one first, but only when the old one is
            // non-zero and owned. For a temporary wrapper the old pointer is just dropped, because
            // native code still owns it. The ownership flag is left unchanged, so the new pointer
            // is treated the same way as the old one. Dispose(bool) frees the array by assigning
            // IntPtr.Zero here, so freeing depends on this branch.
            set
            {
                // If this is no temp pointer (because it is received from native function),
                // we must free this pointer by our own before assigning the new one.
                if (this.ObjectIntPtr != IntPtr.Zero && !this.tempIntPtr)
                {
                    // Free memory of old pointer
                    this.DisposeNativeResources();

                    // Assign the new pointer
                    this.objectIntPtr = value;
                }
                else
                {
                    // Assign the new pointer
                    this.objectIntPtr = value;
                    return;
                }
            }
        }

        /// <summary>
        /// Gets CArray size.
        /// </summary>
        /// <value>CArray size.</value>
        /// <example>
        /// CArray ElementCount
        /// <code>
        /// var myCArray = GetCArrayFromNativeLib();
        /// Console.WriteLine(myCArray.Size);
        /// </code>
        /// </example>
        public int Size
        {
            get
            {
                return this.GetNativeSize();
            }
        }

        /// <summary>
        /// Gets a value indicating whether array is empty.
        /// </summary>
        /// <value><c>true</c> if array is empty, <c>false</c> if array has at least one element.</value>
        /// <example>
        /// Test if array has at least 1 element
        /// <code>
        /// if (!MyCArray.IsEmpty)
        /// {
        ///     Console.WriteLine("Element 1:");
        ///     Console.WriteLine(MyCArray.GetElement(0));
        /// }
        /// </code>
        /// </example>
        public bool IsEmpty
        {
            get
            {
                // Each read asks native code for the current size, so the result follows changes
                // made through the pointer.
                return this.Size == 0;
            }
        }

        /// <summary>
        /// Wraps a native CArray object temporarily without taking ownership.
        /// </summary>
        /// <param name="pointer">Pointer to native CArray object.</param>
        internal void SetTempObjectIntPtr(nint pointer)
        {
            // The previous pointer is replaced without being freed, even if this instance owned
            // it. The new pointer is marked as not owned, so Dispose will leave it alone.
            this.objectIntPtr = pointer;
            this.tempIntPtr = true;
        }

        /// <summary>
        /// Adds a new element at the end of the array.
        /// </summary>
        /// <param name="value">The value of new element. (supports only a basic .NET type)</param>
        /// <returns>Returns true if successfull, otherwise false.</returns>
        /// <example>
        /// Add a new element to an empty CArray.
        /// <code>
        /// myCArray.Add("Testtext");
        /// Console.WriteLine(myCArray.GetElement(0));
        /// </code>
        /// Output: "Testtext"
        /// </example>
        public bool Add(object value)
        {
            // Check input parameter
            if (object.ReferenceEquals(value, null))
            {
                throw new RecoverablePlciException($"The array element was null!");
            }

            // Check if input type matches the generic array type
            if (value.GetType() != typeof(T))
            {
                throw new PlciException(
                    $"Wrong type \"{value.GetType().Name}\" expected type is \"{typeof(T).Name}\".");
            }

            // Store input value in native array
            bool result = false;
            // Dispatch uses the short type name. Each case must keep the same native type as the
            // matching case in GetObjectPointer, or the value would be pushed into an array of a
            // different element type.
            switch (value.GetType().Name)
            {
                case "Boolean":
                    bool boolValue = (bool)value;
                    // The value is copied into a local because the native function takes it by
                    // reference. The boxed argument itself is never passed.
                    result = CArrayImport.CArrayPushBackBoolean(this.ObjectIntPtr, ref boolValue);
                    break;
                case "Char":
                    char charValue = (char)value;
                    result = CArrayImport.CArrayPushBackChar(this.ObjectIntPtr, ref charValue);
                    break;
                case "Byte":
                    byte byteValue = (byte)value;
                    result = CArrayImport.CArrayPushBackByte(this.ObjectIntPtr, ref byteValue);
                    break;
                case "SByte":
                    sbyte sbyteValue = (sbyte)value;
                    result = CArrayImport.CArrayPushBackSByte(this.ObjectIntPtr, ref sbyteValue);
                    break;
                case "Int16":
                    short int16Value = (short)value;
                    result = CArrayImport.CArrayPushBackInt16(this.ObjectIntPtr, ref int16Value);
                    break;
                case "UInt16":
                    ushort uint16Value = (ushort)value;
                    result = CArrayImport.CArrayPushBackUInt16(this.ObjectIntPtr, ref uint16Value);
                    break;
                case "Int32":
                    int int32Value = (int)value;
                    result = CArrayImport.CArrayPushBackInt32(this.ObjectIntPtr, ref int32Value);
                    break;
                case "UInt32":
                    uint uint32Value = (uint)value;
                    result = CArrayImport.CArrayPushBackUInt32(this.ObjectIntPtr, ref uint32Value);
                    break;
                case "Int64":
                    long int64Value = (long)value;
                    result = CArrayImport.CArrayPushBackInt64(this.ObjectIntPtr, ref int64Value);
                    break;
                case "UInt64":
                    ulong uint64Value = (ulong)value;
                    result = CArrayImport.CArrayPushBackUInt64(this.ObjectIntPtr, ref uint64Value);
                    break;
                case "Single":
                    float singleValue = (float)value;
                    result = CArrayImport.CArrayPushBackFloat(this.ObjectIntPtr, ref singleValue);
                    break;
                case "Double":
                    double doubleValue = (double)value;
                    result = CArrayImport.CArrayPushBackDouble(this.ObjectIntPtr, ref doubleValue);
                    break;
                case "String":
                    // Create native CString on the fly
                    CString cString = Common.StringToCString(value.ToString());

                    // Call native method to add CString object to CArray
                    result = CArrayImport.CArrayPushBackCString(this.ObjectIntPtr, cString.ObjectIntPtr);
                    break;
                case "CObject":
                    CObject cObject = value as CObject;
                    // The exact-type check above ensures that the value is a CObject here, so this
                    // null test only guards the as-cast.
                    if (cObject != null)
                    {
                        // Get native pointer to the CObject
                        nint cObjectPtr = cObject.ObjectIntPtr;

                        // Call native method to store the CObject in CArray
                        result = CArrayImport.CArrayPushBackCObject(this.ObjectIntPtr, cObjectPtr);
                    }
                    break;
                default:
                    break;
            }

            // This is false for an unlisted type or when the native push reports failure. A null
            // or mistyped value throws before this point instead.
            return result;
        }

        /// <summary>
        /// Adds a new element at the end of the array.
        /// </summary>
        /// <param name="value">The value of new element.</param>
        /// <param name="encoding">Encoding for CArray of type <see cref="CString"/>.</param>
        /// <returns>Returns true if successfull, otherwise false.</returns>
        /// <example>
        /// Add a new element to an empty CArray.
        /// <code>
        /// myCArray.Add("Testtext", RenbeTo.PlciDotNet.EncodingType.UTF8);
        /// Console.WriteLine(myCArray.GetElement(0));
        /// </code>
        /// Output: "Testtext"
        /// </example>
        public bool Add(string value, EncodingType encoding)
        {
            // Store input value in native array
            bool result = false;

            if (value == null)
            {
                throw new RecoverablePlciException($"The array element was null!");
            }

            // Elements are pushed only when T is string. For any other T the call adds nothing and
            // returns false.
            switch (typeof(T).Name)
            {
                case "String":
                    // Create native CString on the fly
                    CString cString = Common.StringToCString(value);

                    // Call native method to add CString object to CArray
                    result = CArrayImport.CArrayPushBackCString(this.ObjectIntPtr, cString.ObjectIntPtr);
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Gets the element from a defined position in the array.
        /// </summary>
        /// <param name="position">Position of element (first element is position 0).</param>
        /// <returns>Value of the element.</returns>
        public T GetElement(int position)
        {
            object returnValue = null;
            // The position is cast to uint without a range check, so -1 reaches native code as
            // 4294967295.
            switch (typeof(T).Name)
            {
                case "Boolean":
                    returnValue = CArrayImport.CArrayGetElementBoolean(this.ObjectIntPtr, (uint)position);
                    break;
                case "Char":
                    returnValue = CArrayImport.CArrayGetElementChar(this.ObjectIntPtr, (uint)position);
                    break;
                case "Byte":
                    returnValue = CArrayImport.CArrayGetElementByte(this.ObjectIntPtr, (uint)position);
                    break;
                case "SByte":
                    returnValue = CArrayImport.CArrayGetElementSByte(this.ObjectIntPtr, (uint)position);
                    break;
                case "Int16":
                    returnValue = CArrayImport.CArrayGetElementInt16(this.ObjectIntPtr, (uint)position);
                    break;
                case "UInt16":
                    returnValue = CArrayImport.CArrayGetElementUInt16(this.ObjectIntPtr, (uint)position);
                    break;
                case "Int32":
                    returnValue = CArrayImport.CArrayGetElementInt32(this.ObjectIntPtr, (uint)position);
                    break;
                case "UInt32":
                    returnValue = CArrayImport.CArrayGetElementUInt32(this.ObjectIntPtr, (uint)position);
                    break;
                case "Int64":
                    // The 64-bit and floating-point getters return their value through a ref
                    // argument into a zeroed local, not as a return value.
                    long int64Value = 0;
                    CArrayImport.CArrayGetElementInt64(this.ObjectIntPtr, (uint)position, ref int64Value);
                    returnValue = int64Value;
                    break;
                case "UInt64":
                    ulong uint64Value = 0;
                    CArrayImport.CArrayGetElementUInt64(this.ObjectIntPtr, (uint)position, ref uint64Value);
                    returnValue = uint64Value;
                    break;
                case "Single":
                    float singleValue = 0;
                    CArrayImport.CArrayGetElementFloat(this.ObjectIntPtr, (uint)position, ref singleValue);
                    returnValue = singleValue;
                    break;
                case "Double":
                    double doubleValue = 0;
                    CArrayImport.CArrayGetElementDouble(this.ObjectIntPtr, (uint)position, ref doubleValue);
                    returnValue = doubleValue;
                    break;
                case "String":
                    // A fresh native CString is created to receive a copy of the element. Its text
                    // is then read back as a managed string.
                    CString cString = new CString();
                    nint cStrPtr = cString.ObjectIntPtr;
                    CArrayImport.CArrayGetElementCString(this.ObjectIntPtr, (uint)position, cStrPtr);
                    returnValue = cString.GetString();
                    break;
                case "CObject":
                    // The returned CObject is a new wrapper that native code fills from the array
                    // element, so it is a different object from the one that was added.
                    CObject cObject = new CObject();
                    nint cObjectPtr = cObject.ObjectIntPtr;
                    CArrayImport.CArrayGetElementCObject(this.ObjectIntPtr, (uint)position, cObjectPtr);
                    returnValue = cObject;
                    break;
                default:
                    break;
            }

            // ChangeType returns the value unchanged when it is already of type T. For an unlisted
            // value type, returnValue stays null and the conversion throws.
            return (T)System.Convert.ChangeType(
                returnValue,
                typeof(T),
                System.Globalization.NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Convert the CArray to an IList.
        /// </summary>
        /// <returns>The CArray as an IList.</returns>
        /// <example>
        /// CArray as IList
        /// <code>
        /// var myCArray = GetCArrayFromNativeLib();
        /// var tmpList = myCArray.CArrayToIList();
        /// foreach(var item in tmpList)
        /// {
        ///     Console.WriteLine(item);
        /// }
        /// </code>
        /// </example>
        public IList<T> CArrayToIList()
        {
            // The initial capacity comes from the current size. The loop condition calls Size, and
            // so the native code, on every pass.
            List<T> tmpList = new List<T>(this.Size);

            // Elements are read one at a time, each with its own native call through GetElement.
            for (int elementIndex = 0; elementIndex < this.Size; elementIndex++)
            {
                tmpList.Add(this.GetElement(elementIndex));
            }

            return tmpList;
        }

        /// <summary>
        /// Implements the interface method ToString().
        /// </summary>
        /// <returns>The list elements as text.</returns>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            for (int elementIndex = 0; elementIndex < this.Size; elementIndex++)
            {
                // Null elements are skipped. The ", " separator goes only between elements that
                // are appended, so for values 42 and 12 the text is "42, 12".
                object obj = this.GetElement(elementIndex);
                if (obj != null)
                {
                    if (s.Length > 0)
                    {
                        s.Append(", ");
                    }

                    s.Append(obj);
                }
            }

            return s.ToString();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Free managed objects & native resources.
            this.Dispose(true);

            // Unregister object for garbage collection.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets the object pointer.
        /// </summary>
        /// <returns>A pointer.</returns>
        private static nint GetObjectPointer()
        {
            // This list of type names must match the lists in Add, GetElement,
            // GetNativeSize and DisposeNativeResources. A type added in one place but not
            // the others would be created but not sized, read or freed.
            switch (typeof(T).Name)
            {
                case "Boolean":
                    return CArrayImport.CArrayCreateInstanceBoolean();
                case "Char":
                    return CArrayImport.CArrayCreateInstanceChar();
                case "Byte":
                    return CArrayImport.CArrayCreateInstanceByte();
                case "SByte":
                    return CArrayImport.CArrayCreateInstanceSByte();
                case "Int16":
                    return CArrayImport.CArrayCreateInstanceInt16();
                case "UInt16":
                    return CArrayImport.CArrayCreateInstanceUInt16();
                case "Int32":
                    return CArrayImport.CArrayCreateInstanceInt32();
                case "UInt32":
                    return CArrayImport.CArrayCreateInstanceUInt32();
                case "Int64":
                    return CArrayImport.CArrayCreateInstanceInt64();
                case "UInt64":
                    return CArrayImport.CArrayCreateInstanceUInt64();
                case "Single":
                    return CArrayImport.CArrayCreateInstanceFloat();
                case "Double":
                    return CArrayImport.CArrayCreateInstanceDouble();
                case "String":
                    return CArrayImport.CArrayCreateInstanceCString();
                case "CObject":
                    return CArrayImport.CArrayCreateInstanceCObject();
                default:
                    // IntPtr.Zero marks an element type with no native array. The setter skips
                    // freeing for a zero pointer.
                    return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Gets CArray ElementCount.
        /// </summary>
        /// <returns>Returns the size of CArray.</returns>
        private int GetNativeSize()
        {
            // The count is narrowed to int, so every caller can use it as a List capacity and a
            // loop bound.
            switch (typeof(T).Name)
            {
                case "Boolean":
                    return (int)CArrayImport.CArrayGetSizeBoolean(this.ObjectIntPtr);
                case "Char":
                    return (int)CArrayImport.CArrayGetSizeChar(this.ObjectIntPtr);
                case "Byte":
                    return (int)CArrayImport.CArrayGetSizeByte(this.ObjectIntPtr);
                case "SByte":
                    return (int)CArrayImport.CArrayGetSizeSByte(this.ObjectIntPtr);
                case "Int16":
                    return (int)CArrayImport.CArrayGetSizeInt16(this.ObjectIntPtr);
                case "UInt16":
                    return (int)CArrayImport.CArrayGetSizeUInt16(this.ObjectIntPtr);
                case "Int32":
                    return (int)CArrayImport.CArrayGetSizeInt32(this.ObjectIntPtr);
                case "UInt32":
                    return (int)CArrayImport.CArrayGetSizeUInt32(this.ObjectIntPtr);
                case "Int64":
                    return (int)CArrayImport.CArrayGetSizeInt64(this.ObjectIntPtr);
                case "UInt64":
                    return (int)CArrayImport.CArrayGetSizeUInt64(this.ObjectIntPtr);
                case "Single":
                    return (int)CArrayImport.CArrayGetSizeFloat(this.ObjectIntPtr);
                case "Double":
                    return (int)CArrayImport.CArrayGetSizeDouble(this.ObjectIntPtr);
                case "String":
                    return (int)CArrayImport.CArrayGetSizeCString(this.ObjectIntPtr);
                case "CObject":
                    return (int)CArrayImport.CArrayGetSizeCObject(this.ObjectIntPtr);
                default:
                    // An unlisted type reports 0, so IsEmpty is true and the conversion loops do
                    // not run.
                    return 0;
            }
        }

        /// <summary>
        /// Frees the native datastructure.
        /// </summary>
        private void DisposeNativeResources()
        {
            // The native dispose function must match the element type used at creation. This is
            // reached only from the setter, after its ownership and non-zero checks.
            switch (typeof(T).Name)
            {
                case "Boolean":
                    CArrayImport.CArrayDisposeInstanceBoolean(this.ObjectIntPtr);
                    break;
                case "Char":
                    CArrayImport.CArrayDisposeInstanceChar(this.ObjectIntPtr);
                    break;
                case "Byte":
                    CArrayImport.CArrayDisposeInstanceByte(this.ObjectIntPtr);
                    break;
                case "SByte":
                    CArrayImport.CArrayDisposeInstanceSByte(this.ObjectIntPtr);
                    break;
                case "Int16":
                    CArrayImport.CArrayDisposeInstanceInt16(this.ObjectIntPtr);
                    break;
                case "UInt16":
                    CArrayImport.CArrayDisposeInstanceUInt16(this.ObjectIntPtr);
                    break;
                case "Int32":
                    CArrayImport.CArrayDisposeInstanceInt32(this.ObjectIntPtr);
                    break;
                case "UInt32":
                    CArrayImport.CArrayDisposeInstanceUInt32(this.ObjectIntPtr);
                    break;
                case "Int64":
                    CArrayImport.CArrayDisposeInstanceInt64(this.ObjectIntPtr);
                    break;
                case "UInt64":
                    CArrayImport.CArrayDisposeInstanceUInt64(this.ObjectIntPtr);
                    break;
                case "Single":
                    CArrayImport.CArrayDisposeInstanceFloat(this.ObjectIntPtr);
                    break;
                case "Double":
                    CArrayImport.CArrayDisposeInstanceDouble(this.ObjectIntPtr);
                    break;
                case "String":
                    CArrayImport.CArrayDisposeInstanceCString(this.ObjectIntPtr);
                    break;
                case "CObject":
                    CArrayImport.CArrayDisposeInstanceCObject(this.ObjectIntPtr);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (this.disposed)
            {
                // A second call returns here, so the native array is never freed twice. The first
                // call frees it by setting ObjectIntPtr to zero, which goes through the setter's
                // ownership check.
                return;
            }

            // Free unmanaged resources
            this.ObjectIntPtr = IntPtr.Zero;

            // Note disposing has been done.
            this.disposed = true;
        }
    }
}
