/*
 * Tests file transfer over a PLC connection. Writes are cut into chunks of the size
 * GetTransferPaketSize reports, and reads loop until Read signals the end of the file. Missing
 * files, closed handles and removed files all throw PlciException, and the message names
 * FileError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenbeTo.PlciDotNet.Exception;
using Xunit;

namespace RenbeTo.PlciDotNet.Tests
{
    public class FileServiceTests
    {
        [Fact]
        public void FileWrittenInPacketsReadsBackWhole()
        {
            using var plci = TestPlc.Connect();
            var files = plci.GetService<IFileService>();
            var content = new byte[5000];
            new Random(7).NextBytes(content);
            // The loop sends the content in packet-sized slices, and the last slice holds whatever
            // remains. For example, with a packet of 1024, four full slices are sent and the fifth
            // carries 904 bytes.
            int packet = (int)files.GetTransferPaketSize();

            int handle = files.OpenWrite("logs\\run.bin");
            for (int offset = 0; offset < content.Length; offset += packet)
            {
                files.Write(handle, content.Skip(offset).Take(packet).ToArray());
            }

            files.Close(handle);

            var read = new List<byte>();
            handle = files.OpenRead("logs\\run.bin");
            bool end;
            do
            {
                // Read returns true once the end is reached, and each piece is at most the
                // requested size. The final piece is still appended before the loop exits.
                end = files.Read(handle, out byte[] piece, packet);
                Assert.True(piece.Length <= packet);
                read.AddRange(piece);
            }
            while (!end);
            files.Close(handle);
            Assert.Equal(content, read);
        }

        [Fact]
        public void MissingFilesAndHandlesThrowFileErrors()
        {
            using var plci = TestPlc.Connect();
            var files = plci.GetService<IFileService>();
            var error = Assert.Throws<PlciException>(() => files.OpenRead("missing.txt"));
            Assert.Contains("FileError", error.Message);

            int handle = files.OpenWrite("removed.txt");
            files.Close(handle);
            // Closing a handle that is already closed throws, so each handle can be closed only
            // once.
            Assert.Throws<PlciException>(() => files.Close(handle));
            files.RemoveFile("removed.txt");
            Assert.Throws<PlciException>(() => files.OpenRead("removed.txt"));
            // Removing a file that no longer exists throws as well.
            Assert.Throws<PlciException>(() => files.RemoveFile("removed.txt"));
        }
    }
}
