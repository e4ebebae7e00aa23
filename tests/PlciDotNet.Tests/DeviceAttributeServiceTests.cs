/*
 * Checks device attributes on the test PLC. Read-only attributes such as the PLC state follow what
 * the control service does, and writable ones keep what was set. Bulk reads and writes take
 * attribute ids as shorts. The typed GetAttribute<T> converts its result, while the untyped and
 * bulk reads return plain objects.
 */
using System.Collections.Generic;
using RenbeTo.PlciDotNet.Exception;
using Xunit;

namespace RenbeTo.PlciDotNet.Tests
{
    public class DeviceAttributeServiceTests
    {
        [Fact]
        public void AttributesFollowTheDevice()
        {
            using var plci = TestPlc.Connect();
            var attributes = plci.GetService<IDeviceAttributeService>();
            var control = plci.GetService<IPlcControlService>();
            // The untyped overload returns object, which for the manufacturer is a string.
            Assert.IsType<string>(attributes.GetAttribute(StandardDeviceAttribute.Manufacturer));

            control.StopPlc();
            // The state is read right after each control call, so it shows the stop first and then
            // the cold start.
            Assert.Equal(PlcState.PlcStop, attributes.GetAttribute<PlcState>(StandardDeviceAttribute.PlcState));
            control.StartPlc(StartMode.ColdStart);
            Assert.Equal(PlcState.PlcRunning, attributes.GetAttribute<PlcState>(StandardDeviceAttribute.PlcState));

            control.DeleteBootProject();
            // Once the boot project is deleted, ImageOnPlc reads false.
            Assert.False(attributes.GetAttribute<bool>(StandardDeviceAttribute.ImageOnPlc));

            var values = attributes.GetAttributes(new List<short>
            {
                (short)StandardDeviceAttribute.ProductName,
                (short)StandardDeviceAttribute.PlcState,
                (short)StandardDeviceAttribute.ImageOnPlc,
            });
            Assert.Equal(3, values.Count);
            Assert.IsType<string>(values[0]);
            // Results come back in the order of the requested ids. The bulk read returns the state
            // as a boxed int rather than a PlcState, so it is compared with the cast enum value.
            Assert.Equal((int)PlcState.PlcRunning, values[1]);
            Assert.Equal(false, values[2]);
        }

        [Fact]
        public void WritableAttributesKeepWhatIsWritten()
        {
            using var plci = TestPlc.Connect();
            var attributes = plci.GetService<IDeviceAttributeService>();
            attributes.SetAttribute(StandardDeviceAttribute.EClrBootProjName, "Anlage Süd");
            Assert.Equal("Anlage Süd", attributes.GetAttribute<string>(StandardDeviceAttribute.EClrBootProjName));
            // Writing with Utf16 replaces the earlier Utf8 value. The typed read returns a plain
            // string in both cases.
            attributes.SetAttribute(StandardDeviceAttribute.EClrBootProjName, "Ωmega", EncodingType.Utf16);
            Assert.Equal("Ωmega", attributes.GetAttribute<string>(StandardDeviceAttribute.EClrBootProjName));

            // Ids and values pair up by position: the CRC attribute takes a uint and SourceOnPlc
            // takes a bool.
            attributes.SetAttributes(
                new List<short> { (short)StandardDeviceAttribute.EClrMetaCrc, (short)StandardDeviceAttribute.SourceOnPlc },
                new List<object> { 0xBEEFu, true });
            Assert.Equal(0xBEEFu, attributes.GetAttribute<uint>(StandardDeviceAttribute.EClrMetaCrc));
            Assert.True(attributes.GetAttribute<bool>(StandardDeviceAttribute.SourceOnPlc));

            // Setting PlcState throws, and a bulk read of id 0x0002 is rejected.
            Assert.Throws<PlciException>(() => attributes.SetAttribute(StandardDeviceAttribute.PlcState, 7));
            Assert.Throws<PlciException>(() => attributes.GetAttributes(new List<short> { 0x0002 }));
        }
    }
}
