/*
 * Runs stop, warm start and reset on the test PLC. It checks that an undefined start mode throws
 * and that ActivateBootProject fails once the boot project has been deleted.
 */
using RenbeTo.PlciDotNet.Exception;
using Xunit;

namespace RenbeTo.PlciDotNet.Tests
{
    public class PlcControlServiceTests
    {
        [Fact]
        public void ControlCallsRunAndInvalidOnesThrow()
        {
            using var plci = TestPlc.Connect();
            var control = plci.GetService<IPlcControlService>();
            control.StopPlc();
            control.StartPlc(StartMode.WarmStart);
            control.Reset();
            Assert.Throws<PlciException>(() => control.StartPlc((StartMode)7));

            control.DeleteBootProject();
            Assert.Throws<PlciException>(() => control.ActivateBootProject());
        }
    }
}
