/*
 * Stand-in for the host ERP's image and document-scanning services. FillData puts an image's name,
 * description, type and bytes (base64) into an image record; FileImage stores that record in the
 * image file and frees the buffer.
 */
using System;

namespace Brirero.Pilot.DocumentScanner
{
    public static class ImageScanningService
    {
        public const int NAME = 1, DESCRIPTION = 2, TYPE = 3, DATA = 4;

        public static void FillData(Belrelor.ManagedMMD imageMMD, byte[] bytes, string name, string description, string type)
        {
            imageMMD.PutField(NAME, 0, name);
            imageMMD.PutField(DESCRIPTION, 0, description);
            imageMMD.PutField(TYPE, 0, type);
            imageMMD.PutField(DATA, 0, Convert.ToBase64String(bytes));
        }
    }
}

namespace Belrelor.Image
{
    public static class ImageManagementService
    {
        public static ulong FileImage(ManagedPWS pws, ManagedMMD imageMMD)
        {
            return ManagedMMD.SaveMMDAndDump(pws.dbapl, imageMMD.Native);
        }
    }
}
