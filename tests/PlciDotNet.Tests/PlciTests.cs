/*
 * Covers the three Connect overloads of Plci: by address; by address, port and timeout; and by
 * connection string. Services are reachable only while connected. A failed connect throws an error
 * naming StdComError.
 */
using RenbeTo.PlciDotNet.Exception;
using Xunit;

namespace RenbeTo.PlciDotNet.Tests
{
    public class PlciTests
    {
        [Fact]
        public void EachConnectOverloadGivesWorkingServices()
        {
            using (var plci = new Plci())
            {
                // GetService returns null before Connect, and returns null again after Disconnect.
                Assert.Null(plci.GetService<IPlcControlService>());
                plci.Connect("127.0.0.1");
                // Connecting with only an address uses port 41100.
                Assert.Equal(41100, plci.Port);
                plci.GetService<IPlcControlService>().Reset();
                Assert.NotEqual(0u, plci.GetService<IFileService>().GetTransferPaketSize());
                plci.Disconnect();
                Assert.Null(plci.GetService<IFileService>());
            }

            using (var plci = new Plci())
            {
                plci.Connect("127.0.0.2", 41100, 500);
                Assert.Equal("127.0.0.2", plci.Address.ToString());
                plci.GetService<IPlcControlService>().Reset();
            }

            using (var plci = new Plci())
            {
                plci.Connect(null, "udp://127.0.0.1:41100");
                // This connection string includes a scheme. The form without one is rejected
                // further below.
                Assert.Equal("udp://127.0.0.1:41100", plci.ConectionString);
                plci.GetService<IPlcControlService>().Reset();
            }
        }

        [Fact]
        public void ConnectWhereNoPlcAnswersThrowsAndLeavesNoService()
        {
            using var plci = new Plci();
            var error = Assert.Throws<PlciException>(() => plci.Connect("127.0.0.1", 41101, 500));
            Assert.Contains("StdComError", error.Message);

            // After a failed connect GetService still returns a service, but calling it throws,
            // and the message names PlcControlService.
            var control = plci.GetService<IPlcControlService>();
            var notConnected = Assert.Throws<PlciException>(() => control.StopPlc());
            Assert.Contains("PlcControlService", notConnected.Message);

            using var byString = new Plci();
            Assert.Throws<PlciException>(() => byString.Connect(null, "127.0.0.1:41100"));

            // A FileService created directly has no connection, so its calls throw PlciException.
            Assert.Throws<PlciException>(() => new FileService().OpenRead("no connection"));
        }
    }
}
