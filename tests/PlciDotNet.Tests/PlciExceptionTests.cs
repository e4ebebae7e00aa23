/*
 * Checks that ThrowSpecializedError builds its message from the class type, code and add code.
 * Class type 2 appears as FileError.
 */
using RenbeTo.PlciDotNet.Exception;
using Xunit;

namespace RenbeTo.PlciDotNet.Tests
{
    public class PlciExceptionTests
    {
        [Fact]
        public void SpecializedErrorTellsSourceCodeAndAddCode()
        {
            var data = new PlciExceptionData { ExceptionClassType = 2, Code = 5, AddCode = 17 };
            var error = Assert.Throws<PlciException>(() => PlciException.ThrowSpecializedError(data));
            Assert.Equal("FileError: Code 5, AddCode 17", error.Message);
        }
    }
}
