/*
 * Checks that CArray returns its elements in insertion order. Elements can come from Add or from a
 * constructor, and are read through GetElement, ToString and CArrayToIList. Rejected input leaves
 * the array unchanged. Test parallelization is turned off for the whole assembly, so every test
 * class here runs one after another.
 */
using System.Collections.Generic;
using RenbeTo.PlciDotNet.Exception;
using RenbeTo.PlciDotNet.Internal;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenbeTo.PlciDotNet.Tests
{
    public class CArrayTests
    {
        [Fact]
        public void ElementsAddedComeBackInOrder()
        {
            var ints = new CArray<int>();
            Assert.True(ints.IsEmpty);
            // Add returns true on success. The ToString check below shows the elements joined with
            // ", " in the order they were added.
            Assert.True(ints.Add(42));
            Assert.True(ints.Add(12));
            Assert.Equal(2, ints.Size);
            Assert.False(ints.IsEmpty);
            Assert.Equal(12, ints.GetElement(1));
            Assert.Equal("42, 12", ints.ToString());

            var doubles = new CArray<double>(new[] { 1.5, -2.25 });
            Assert.Equal(new[] { 1.5, -2.25 }, doubles.CArrayToIList());

            var strings = new CArray<string>(new List<string> { "plain", "Grüße, Ωmega" });
            Assert.Equal("Grüße, Ωmega", strings.GetElement(1));
            Assert.Equal(new[] { "plain", "Grüße, Ωmega" }, strings.CArrayToIList());
        }

        [Fact]
        public void AddRejectsNullAndOtherTypes()
        {
            var ints = new CArray<int>();
            // A null value throws the recoverable exception, but a value of the wrong type throws
            // a plain PlciException. Neither one adds an element.
            Assert.Throws<RecoverablePlciException>(() => ints.Add(null));
            var error = Assert.Throws<PlciException>(() => ints.Add("42"));
            Assert.IsNotType<RecoverablePlciException>(error);
            Assert.True(ints.IsEmpty);
        }
    }
}
