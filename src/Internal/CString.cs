using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RenbeTo.PlciDotNet.Internal
{
    /// <summary>
    /// Wraps a native CString, a text that the native side keeps as UTF-8 bytes.
    /// </summary>
    internal class CString : IDisposable
    {
        #region CString - Import

        [DllImport(Plci.NativeDllPath)]
        private static extern IntPtr CStringCreateInstance();

        [DllImport(Plci.NativeDllPath)]
        private static extern void CStringDisposeInstance(IntPtr objPtr);

        [DllImport(Plci.NativeDllPath)]
        private static extern void CStringSetString(IntPtr objPtr, byte[] value, int length);

        [DllImport(Plci.NativeDllPath)]
        private static extern void CStringGetString(IntPtr objPtr, out IntPtr value, out int length);

        #endregion

        private bool disposed = false;

        #region Constructor(s)

        /// <summary>
        /// Creates a new, empty native CString owned by this wrapper.
        /// </summary>
        public CString()
        {
            ObjectIntPtr = CStringCreateInstance();
        }

        #endregion

        #region Destructor

        ~CString()
        {
            Dispose(false);
        }

        #endregion

        /// <summary>
        /// Pointer to the native CString.
        /// </summary>
        public IntPtr ObjectIntPtr { get; private set; }

        /// <summary>
        /// Stores the text in the native CString as UTF-8 bytes.
        /// </summary>
        /// <param name="value">Text to store.</param>
        public void SetString(string value)
        {
            var bytedata = Encoding.UTF8.GetBytes(value);
            CStringSetString(ObjectIntPtr, bytedata, bytedata.Length);
        }

        /// <summary>
        /// Reads the text of the native CString.
        /// </summary>
        /// <returns>The text.</returns>
        public string GetString()
        {
            IntPtr iptr;
            int length;
            CStringGetString(ObjectIntPtr, out iptr, out length);
            var destination = new byte[length];
            Marshal.Copy(iptr, destination, 0, length);
            return Encoding.UTF8.GetString(destination, 0, length);
        }

        #region Dispose methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            CStringDisposeInstance(ObjectIntPtr);
            ObjectIntPtr = IntPtr.Zero;
            disposed = true;
        }

        #endregion
    }
}
