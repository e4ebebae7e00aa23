namespace RenbeTo.PlciDotNet.Tests
{
    internal static class TestPlc
    {
        /// <summary>A Plci connected to the stand-in PLC on this machine.</summary>
        internal static Plci Connect()
        {
            var plci = new Plci();
            plci.Connect("127.0.0.1");
            return plci;
        }
    }
}
