/*
 * Runs against a live PLC opened by TestPlc.Connect. Variables written by name read back as their
 * CLR types. An unknown name or mismatched lists throw PlciException. A subscription keeps
 * returning current values until it is destroyed.
 */
using System.Collections.Generic;
using RenbeTo.PlciDotNet.Exception;
using Xunit;

namespace RenbeTo.PlciDotNet.Tests
{
    public class DataAccessServiceTests
    {
        [Fact]
        public void WrittenVariablesReadBackWithTheirTypes()
        {
            using var plci = TestPlc.Connect();
            var data = plci.GetService<IDataAccessService>();
            var names = new[] { "Main.count", "Main.ratio", "Main.text", "Main.table" };
            // Names and values pair up by position, and the int array is written as a single array
            // variable.
            data.WriteVariables(names, new object[] { 42, 0.5, "Grüße", new[] { 1, 2, 3 } });

            var values = data.ReadVariables(names);
            Assert.Equal(42, Assert.IsType<int>(values[0]));
            Assert.Equal(0.5, Assert.IsType<double>(values[1]));
            Assert.Equal("Grüße", Assert.IsType<string>(values[2]));
            // An array variable comes back as an IList<int>, which the assertion accepts whether
            // or not it is an int[].
            Assert.Equal(new[] { 1, 2, 3 }, Assert.IsAssignableFrom<IList<int>>(values[3]));

            // One unknown name makes the whole read throw, so no partial result is returned.
            Assert.Throws<PlciException>(() => data.ReadVariables(new[] { "Main.count", "Main.neverWritten" }));
            // Four names with only one value throws, so both lists must have the same length.
            Assert.Throws<PlciException>(() => data.WriteVariables(names, new object[] { 1 }));
        }

        [Fact]
        public void SubscriptionGivesCurrentValuesUntilDestroyed()
        {
            using var plci = TestPlc.Connect();
            var data = plci.GetService<IDataAccessService>();
            var names = new[] { "Watch.level", "Watch.state" };
            data.WriteVariables(names, new object[] { 1.5f, "idle" });
            var subscription = data.CreateSubscription(names);

            data.WriteVariables(names, new object[] { 2.5f, "busy" });
            // GetResponse returns the values written after the subscription was created, in the
            // order of the subscribed names.
            Assert.Equal(new object[] { 2.5f, "busy" }, data.GetResponse(subscription));

            data.DestroySubscription(subscription);
            // After DestroySubscription the handle is rejected. Creating a subscription on an
            // unknown name fails in the same way.
            Assert.Throws<PlciException>(() => data.GetResponse(subscription));
            Assert.Throws<PlciException>(() => data.CreateSubscription(new[] { "Watch.none" }));
        }
    }
}
