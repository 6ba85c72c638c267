/*
 * Sends AddImage requests with base64 image bytes through SystemTests.Call and checks the last
 * record of the IMAGE file and the file stored under the IMAGE FOLDER host setting. Setup runs
 * first so the store and settings are loaded before RecordStore is read.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Belrelor;
using Xunit;

namespace WebServices.Tests
{
    /// <summary>image.AddImage, read back from the stand-in store and its image folder.</summary>
    public class ImageTests
    {
        static string AddImage(string name, byte[] bytes)
        {
            return SystemTests.Call("image", "AddImage", "{\"Name\":\"" + name + "\",\"Description\":\"field photo\",\"ImageBytes\":\"" + Convert.ToBase64String(bytes) + "\"}").ToString();
        }

        [Fact]
        public void AddImageFilesTheJpegAsAPng()
        {
            Host.Program.Setup();
            byte[] jpeg;
            // Builds a 7 by 5 bitmap saved as JPEG; the stored file must be a PNG of the same
            // size, the record's fields 1 to 3 must hold name, description and png, and field 4
            // must hold the stored file name.
            using (var bitmap = new Bitmap(7, 5))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                jpeg = stream.ToArray();
            }
            Assert.Contains("\"success\"", AddImage("plot-7", jpeg));
            var record = RecordStore.RecordsOf(ManagedGlobalDatabases.IMAGE).Last();
            Assert.Equal(new[] { "plot-7", "field photo", "png" }, new[] { 1, 2, 3 }.Select(f => record.Fields[f].Single()));
            var stored = File.ReadAllBytes(Path.Combine(Path.GetFullPath(HostSettings.Get("IMAGE FOLDER")), record.Fields[4].Single()));
            using (var png = Image.FromStream(new MemoryStream(stored)))
            {
                Assert.Equal(ImageFormat.Png, png.RawFormat);
                Assert.Equal(new Size(7, 5), png.Size);
            }
        }

        [Fact]
        public void BytesThatAreNoImageAnswerBadRequestAndFileNothing()
        {
            Host.Program.Setup();
            // Counts IMAGE records first, so the test can show that the text bytes, refused with
            // code 7, added none.
            var before = RecordStore.RecordsOf(ManagedGlobalDatabases.IMAGE).Count;
            var answer = AddImage("notes", System.Text.Encoding.ASCII.GetBytes("not a picture"));
            Assert.Contains("\"code\": 7", answer);
            Assert.Equal(before, RecordStore.RecordsOf(ManagedGlobalDatabases.IMAGE).Count);
        }
    }
}
