/*
 * Exercises CObject as a value holder that records its own kind. SetValue or SetArray stores a
 * value, the Is queries and the meta type getters report what is held, and GetValue or GetArray
 * returns it. Strings remember their encoding, arrays come back as lists, and unsupported types
 * throw PlciException.
 */
using System.Collections.Generic;
using RenbeTo.PlciDotNet.Exception;
using RenbeTo.PlciDotNet.Internal;
using Xunit;

namespace RenbeTo.PlciDotNet.Tests
{
    public class CObjectTests
    {
        /// <summary>
        /// Each call uses a fresh CObject and runs set, check, get in that order. The IsElementary
        /// assertion fails for anything CObject does not treat as elementary, so only elementary
        /// values belong here.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            var cObject = new CObject();
            cObject.SetValue(value);
            Assert.True(cObject.IsElementary());
            return cObject.GetValue<T>();
        }

        [Fact]
        public void ValuesComeBackAsSet()
        {
            Assert.Equal(-123456, RoundTrip(-123456));
            // A value close to long.MinValue checks that a 64-bit integer at the edge of its range
            // comes back unchanged.
            Assert.Equal(long.MinValue + 7, RoundTrip(long.MinValue + 7));
            Assert.Equal(3.14159, RoundTrip(3.14159));
            Assert.True(RoundTrip(true));
            Assert.Equal('x', RoundTrip('x'));

            var cObject = new CObject();
            cObject.SetValue(42);
            Assert.Equal(MetaElementType.Int32, cObject.GetMetaElementType());
            // ToString reports the name of the stored meta type, here Int32, and not the value 42.
            Assert.Equal("Int32", cObject.ToString());
        }

        [Fact]
        public void StringsKeepTheirEncoding()
        {
            var utf8 = new CObject();
            // When no encoding is given, SetValue records Utf8, as the next assertion shows.
            utf8.SetValue("Grüße");
            Assert.True(utf8.IsString());
            Assert.Equal(EncodingType.Utf8, utf8.GetEncoding());
            Assert.Equal("Grüße", utf8.GetValue<string>());

            var utf16 = new CObject();
            utf16.SetValue("Ωmega ü", EncodingType.Utf16);
            Assert.Equal(EncodingType.Utf16, utf16.GetEncoding());
            Assert.Equal("Ωmega ü", utf16.GetValue<string>());

            var padded = new CObject();
            // Trailing NUL characters are removed on read, so "AB\0\0" comes back as "AB".
            padded.SetValue("AB\0\0");
            Assert.Equal("AB", padded.GetValue<string>());
        }

        [Fact]
        public void ArraysComeBackAsLists()
        {
            var ints = new CObject();
            ints.SetArray(new[] { 3, 1, 2 });
            Assert.True(ints.IsArray());
            Assert.True(ints.IsElementaryArray());
            Assert.Equal(3, ints.GetArrayLength());
            Assert.Equal(MetaElementType.Int32, ints.GetMetaElementArrayType());
            Assert.Equal(new[] { 3, 1, 2 }, ints.GetArray<int>());

            var strings = new CObject();
            strings.SetArray(new List<string> { "eins", "zwei" });
            Assert.True(strings.IsStringArray());
            Assert.Equal(MetaElementType.String, strings.GetMetaElementArrayType());
            Assert.Equal(new[] { "eins", "zwei" }, strings.GetArray<string>());
        }

        [Fact]
        public void UnsupportedValuesThrow()
        {
            var cObject = new CObject();
            Assert.Throws<RecoverablePlciException>(() => cObject.SetValue(null));
            // An enum value is refused even though an integer underneath it would be accepted.
            // SetValue throws PlciException and does not convert it.
            Assert.Throws<PlciException>(() => cObject.SetValue(StartMode.ColdStart));
            Assert.Throws<PlciException>(() => cObject.SetArray(new[] { new object() }));
            // A char array can be stored, but GetArray<char> throws. For arrays, char is accepted
            // on write and rejected on read.
            cObject.SetArray(new[] { 'a', 'b' });
            Assert.Throws<PlciException>(() => cObject.GetArray<char>());
        }
    }
}
