namespace RenbeTo.PlciDotNet
{
    /// <summary>
    /// A service of the PLC. Plci.GetService creates it and hands it the connection through
    /// InitService.
    /// </summary>
    internal interface IService
    {
        /// <summary>
        /// Creates the native service on the given connection.
        /// </summary>
        /// <param name="plcHandle">Connected instance of the Plci class.</param>
        /// <returns>True if the native service was created.</returns>
        bool InitService(Plci plcHandle);
    }
}
