/*
 * Stand-in for the host ERP's image and document-scanning services. FillData puts an image's name,
 * description and type into an image record and holds its bytes with the buffer; FileImage stores
 * the record in the image file, writes the bytes to the folder named by the IMAGE FOLDER setting
 * as <record DMA in hex>.<type>, keeps that file name in the record's DATA field and frees the
 * buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Brirero.Pilot.DocumentScanner
{
    public static class ImageScanningService
    {
        public const int NAME = 1, DESCRIPTION = 2, TYPE = 3, DATA = 4;

        static readonly Dictionary<IntPtr, byte[]> pending = new Dictionary<IntPtr, byte[]>();

        public static void FillData(Belrelor.ManagedMMD imageMMD, byte[] bytes, string name, string description, string type)
        {
            imageMMD.PutField(NAME, 0, name);
            imageMMD.PutField(DESCRIPTION, 0, description);
            imageMMD.PutField(TYPE, 0, type);
            lock (pending) pending[imageMMD.Native] = bytes;
        }

        /// <summary>The bytes that FillData gave this buffer, taken from it; null when there are none.</summary>
        internal static byte[] TakeData(Belrelor.ManagedMMD imageMMD)
        {
            lock (pending)
            {
                return pending.Remove(imageMMD.Native, out var bytes) ? bytes : null;
            }
        }
    }
}

namespace Belrelor.Image
{
    using Brirero.Pilot.DocumentScanner;

    public static class ImageManagementService
    {
        public static ulong FileImage(ManagedPWS pws, ManagedMMD imageMMD)
        {
            var bytes = ImageScanningService.TakeData(imageMMD);
            if (bytes != null)
            {
                var folder = Path.GetFullPath(HostSettings.Get("IMAGE FOLDER"));
                Directory.CreateDirectory(folder);
                var fileName = ManagedMMD.SaveMMD(pws.dbapl, imageMMD.Native).ToString("X") + "." + imageMMD.GetFieldString(ImageScanningService.TYPE);
                File.WriteAllBytes(Path.Combine(folder, fileName), bytes);
                imageMMD.PutField(ImageScanningService.DATA, 0, fileName);
            }
            return ManagedMMD.SaveMMDAndDump(pws.dbapl, imageMMD.Native);
        }
    }
}
